/*
 * Models a typed pointer into a value held behind another address slot, as that base address plus
 * a byte offset. A read fetches the target value, cuts the element's bytes out at the offset and
 * rebuilds a slot of the element type. A write reads the whole target, patches the element's bytes
 * in, rebuilds the value and stores the whole thing back. Pointer arithmetic and retyping create
 * new slots that share the same base address.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using System.Diagnostics;

namespace Ilrun
{
	class PointerSlot : BaseAddressSlot
	{
		private Microsoft.VisualStudio.Debugger.Metadata.Type m_type;
		private Slot m_addr;
		private int m_offset;
		private int m_size;

		[ThreadStatic]
		private static InfiniteRecursionGuard s_irgLoadIndirect = new InfiniteRecursionGuard(100, "PointerSlot.LoadIndirect");

		internal PointerSlot(Microsoft.VisualStudio.Debugger.Metadata.Type type, Slot addr, int offset) : base(addr.Host)
		{
			m_type = type;
			m_addr = addr;
			m_offset = offset;
			// The element size is the number of bytes each read or write covers.
			m_size = DefaultHostUtility.GetSizeOfType(DefaultHost, type.GetElementType());
		}

		public override Slot PointerAdd(int offset)
		{
			int newOffset = m_offset + offset;
			return new PointerSlot(m_type, m_addr, newOffset);
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[] {m_addr};
			}
		}

		public override Slot ConvertToPointer(Microsoft.VisualStudio.Debugger.Metadata.Type pointerType)
		{
			// Converting to a void pointer wraps this slot as an untyped address. Any other
			// pointer type keeps the base and offset but takes the new element size.
			return Utility.GetRawElementType(pointerType.GetElementType()) == System.Reflection.Adds.CorElementType.Void
				? (Slot)new UntypedAddressSlot(this, pointerType) : new PointerSlot(pointerType, m_addr, m_offset);
		}

		public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
		{
			return m_type;
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Pointer to {0}", m_addr);
		}

		public override long GetAsPointerWorker()
		{
			return m_addr.GetAsPointerWorker() + m_offset;
		}

		public override VirtualAddress GetVirtualAddress()
		{
			VirtualAddress addr = m_addr.GetVirtualAddress();
			return new VirtualAddress(addr.Domain, addr.Offset + m_offset);
		}

		private static InfiniteRecursionGuard IrgLoadIndirect
		{
			get
			{
				if (s_irgLoadIndirect == null)
				{
					s_irgLoadIndirect = new InfiniteRecursionGuard(100, "PointerSlot.LoadIndirect");
				}
				return s_irgLoadIndirect;
			}
		}

		public override Slot LoadIndirect()
		{
			using (new InfiniteRecursionGuardClient(IrgLoadIndirect))
			{
				if (m_addr.IsNull())
				{
					throw new InterpreterExecutionException("Attempt to dereference null pointer");
				}
				byte[] buffer = new byte[m_size];
				int bufferSize = m_addr.LoadIndirect().GetObjectLayout().ObjectSize;
				// If the element lies wholly inside the target's layout, it is read from the
				// target's byte image. With a 16-byte target and a 4-byte element, offset 12 fits,
				// while offset 14 falls to BulkLoadIndirect.
				if (m_offset >= 0 && m_size + m_offset <= bufferSize)
				{
					Slot targetSlot = m_addr.LoadIndirect();
					byte[] sizedBuffer = new byte[bufferSize];
					Utility.GetBytesFromValueType(targetSlot, sizedBuffer, 0, sizedBuffer.Length);
					try
					{
						Array.Copy(sizedBuffer, m_offset, buffer, 0, buffer.Length);
					}
					catch (Exception)
					{
						throw new AssertedInterpreterExecutionException("Bug in array bounds logic");
					}
				}
				else
				{
					m_addr.BulkLoadIndirect(m_offset, buffer, 0, m_size);
				}
				Microsoft.VisualStudio.Debugger.Metadata.Type type = m_type.GetElementType();
				Slot ret = DefaultHostUtility.GetValueTypeSlotFromBytes(SlotFactory, type, buffer, 0, buffer.Length);
				// An element that is itself a pointer is rebuilt from its bytes and then converted
				// to that pointer type.
				if (type.IsPointer)
					ret = ret.ConvertToPointer(type);
				return ret;
			}
		}

		public override void StoreIndirect(Slot value)
		{
			if (m_addr.IsNull())
			{
				throw new InterpreterExecutionException("Attempt to dereference null pointer");
			}
			Slot targetSlot = m_addr.LoadIndirect();
			byte[] tgtData = new byte[SlotDecoder.GetSize(targetSlot)];
			Utility.GetBytesFromValueType(targetSlot, tgtData, 0, tgtData.Length);
			// The value's first m_size bytes overwrite the target image starting at m_offset.
			value.GetBytes(tgtData, m_offset, 0, m_size);
			Slot slot = DefaultHostUtility.GetValueTypeSlotFromBytes(SlotFactory, targetSlot.GetTypeX(), tgtData, 0, tgtData.Length);
			// The rebuilt value goes through TryAutoMarshalInternal against the base address's
			// element type before being stored back.
			Slot slot2 = VirtualMachine.TryAutoMarshalInternal(slot, m_addr.GetTypeX().GetElementType());
			m_addr.StoreIndirect(slot2);
		}
	}
}

/*
 * Models a pointer as a bare address with a type but no readable target. It can be tested for
 * null, offset, retyped, copied and turned into bytes or an integer. Dereferencing it or calling a
 * method on it throws. Conversion, addition and copying each build a new slot, and no method here
 * changes the address or type after construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	[DebuggerDisplay("{DebuggerDisplay()}")]
	class OpaquePointerSlot : BaseAddressSlot
	{
		private Microsoft.VisualStudio.Debugger.Metadata.Type m_type;
		private ulong m_addr;

		internal OpaquePointerSlot(IHost host, Type type, ulong addr)
			: base(host)
		{
			m_type = type;
			m_addr = addr;
		}

		internal string DebuggerDisplay()
		{
			return string.Format("0x{0:x} {{{1}}}", m_addr, m_type);
		}

		public override long GetAsPointerWorker()
		{
			return (long) m_addr;
		}

		public override VirtualAddress GetVirtualAddress()
		{
			// The address carries no domain, only the raw offset.
			return new VirtualAddress(null, (long) m_addr);
		}

		public override Slot ConvertToPointer(Type pointerType)
		{
			return new OpaquePointerSlot(Host, pointerType, m_addr);
		}

		internal override ICollection<Slot> ChildSlots
		{
			get
			{
				return new Slot[] {};
			}
		}

		public override Slot MakeValueTypeCopy()
		{
			return new OpaquePointerSlot(Host, m_type, m_addr);
		}

		public override bool IsNull()
		{
			return m_addr == 0;
		}

		public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
		{
			// The bytes come from the eight-byte address in machine byte order; slotOffset and
			// length pick the window copied.
			Array.Copy(BitConverter.GetBytes(m_addr), slotOffset, buffer, bufferOffset, length);
		}

		public override Slot ConvertToInteger(CorElementType integerType)
		{
			// The requested integer type is not consulted; the result is built from the full
			// 64-bit address.
			return Utility.GetSlotForObject(SlotFactory, m_addr);
		}

		public override Slot PointerAdd(int offset)
		{
			// The offset is in bytes and signed, so adding -8 to 0x1000 gives 0xFF8.
			long newAddr = ((long) m_addr) + offset;
			return new OpaquePointerSlot(Host, m_type, (ulong) newAddr);
		}

		public override Type GetTypeX()
		{
			return m_type;
		}

		public override Slot LoadIndirect()
		{
			throw new InterpreterExecutionException("Illegal attempt to dereference an opaque pointer");
		}

		public override void StoreIndirect(Slot value)
		{
			throw new InterpreterExecutionException("Illegal attempt to dereference an opaque pointer");
		}

		internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
		{
			useInterpreter = false;
			throw new AssertedInterpreterExecutionException("Cannot execute method on opaque pointer slot");
		}

		internal Type Type
		{
			get
			{
				return m_type;
			}
		}

		internal ulong Address
		{
			get
			{
				return m_addr;
			}
		}
	}
}

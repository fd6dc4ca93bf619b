/*
 * Presents a pointer slot as a managed reference: its type is a by-ref of the pointer's element
 * type, so an int pointer appears as int by reference. Loads, stores, bulk transfers and
 * conversions all pass straight through to the wrapped pointer.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics.Contracts;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	class PointerAsReferenceSlot : BaseAddressSlot
	{
		private Slot m_pointer;

		public PointerAsReferenceSlot(Slot pointer)
			: base(pointer.Host)
		{
			m_pointer = pointer;
		}

		public override string ToString()
		{
			return "Pointer as reference: " + m_pointer;
		}

		public override Type GetTypeX()
		{
			return m_pointer.GetTypeX().GetElementType().MakeByRefType();
		}

		public override Slot LoadIndirect()
		{
			return m_pointer.LoadIndirect();
		}

		public override void StoreIndirect(Slot value)
		{
			m_pointer.StoreIndirect(value);
		}

		public override void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
		{
			m_pointer.BulkLoadIndirect(slotOffset, data, offset, length);
		}

		public override void BulkStoreIndirect(byte[] data, int offset, int length)
		{
			m_pointer.BulkStoreIndirect(data, offset, length);
		}

		public override Slot ConvertToPointer(Type pointerType)
		{
			return m_pointer.ConvertToPointer(pointerType);
		}

		public override Slot ConvertToInteger(CorElementType integerType)
		{
			// The cast requires the wrapped pointer to be a DefaultSlot; any other slot type
			// throws InvalidCastException here.
			return ((DefaultSlot) m_pointer).ConvertToInteger(integerType);
		}
	}
}

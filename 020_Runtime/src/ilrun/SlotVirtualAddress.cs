namespace Ilrun
{
    /// <summary>The memory of a location of the interpreter: an address slot (a variable, field or array element).</summary>
    internal class SlotVirtualAddress : IVirtualAddress
    {
        private readonly Slot m_location;

        public SlotVirtualAddress(Slot location)
        {
            m_location = location;
        }

        public byte[] ReadMemory()
        {
            return m_location.LoadIndirect().GetBytes();
        }

        public void WriteMemory(byte[] bytes)
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type type = m_location.GetTypeX().GetElementType();
            PrimitiveType primitive = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
            if (primitive != PrimitiveType.Invalid)
            {
                m_location.StoreIndirect(Utility.GetSlotForPrimitive(m_location.SlotFactory, PrimitiveImpl.GetValueFromBytes(primitive, bytes)));
                return;
            }
            m_location.BulkStoreIndirect(bytes, 0, bytes.Length);
        }

        public ulong ReadMemoryAsAddress()
        {
            return (ulong)m_location.LoadIndirect().GetAsPointer();
        }

        public bool IsNullReference()
        {
            return m_location.LoadIndirect().IsNull();
        }

        public Slot ReadReference()
        {
            return m_location.LoadIndirect();
        }

        public void WriteReference(Slot value)
        {
            m_location.StoreIndirect(value);
        }
    }
}

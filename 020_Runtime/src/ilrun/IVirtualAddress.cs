namespace Ilrun
{
    /// <summary>The memory of one debuggee location, as the memory manager hands it to the fake values.</summary>
    internal interface IVirtualAddress
    {
        /// <summary>The bytes of the value held (a primitive's, or a struct's per its layout).</summary>
        byte[] ReadMemory();
        void WriteMemory(byte[] bytes);
        /// <summary>The address a pointer held here points to.</summary>
        ulong ReadMemoryAsAddress();
        bool IsNullReference();
        /// <summary>The object a reference held here refers to.</summary>
        Slot ReadReference();
        void WriteReference(Slot value);
    }
}

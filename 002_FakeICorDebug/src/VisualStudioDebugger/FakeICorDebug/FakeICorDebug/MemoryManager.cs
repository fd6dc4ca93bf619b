using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>The debuggee memory the fake values read and write.</summary>
    class MemoryManager
    {
        private readonly GlobalContext m_context;

        internal MemoryManager(GlobalContext context)
        {
            m_context = context;
        }

        /// <summary>Counts the debuggee's runs: the interpreter's memory epoch, which changes whenever its memory may have.</summary>
        public int ContinueCount
        {
            get { return m_context.Host.CurrentMemoryEpoch; }
        }

        public IVirtualAddress GetVirtualAddressForCorValue(ICorValue value)
        {
            return new SlotVirtualAddress(m_context.GetAddressSlotForCorValue(value));
        }
    }
}

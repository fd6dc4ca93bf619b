using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>An interpreter value shown to the debugger as an ICorDebugValue.</summary>
    abstract class FakeValueBase : ICorDebugValue
    {
        protected FakeProcess m_process;
        private readonly ulong m_address;
        private readonly CorAppDomain m_appDomain;

        protected FakeValueBase(FakeProcess process, ulong address, CorAppDomain appDomain)
        {
            m_process = process;
            m_address = address;
            m_appDomain = appDomain;
        }

        internal FakeProcess Process
        {
            get { return m_process; }
        }

        internal CorAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        public abstract Slot Slot { get; }

        public abstract Microsoft.VisualStudio.Debugger.Metadata.Type TypeX { get; }

        public abstract int Size { get; }

        public virtual void GetType(out System.Reflection.Adds.CorElementType pType)
        {
            pType = TypeX.GetRawElementType();
        }

        public void GetSize(out uint pSize)
        {
            pSize = (uint)Size;
        }

        public int GetAddress(out ulong pAddress)
        {
            pAddress = m_address;
            return 0;
        }
    }
}

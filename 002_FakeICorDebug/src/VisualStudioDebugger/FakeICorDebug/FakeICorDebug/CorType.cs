using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A type the debugger hands over, in the app domain it belongs to.</summary>
    class CorType
    {
        private readonly ICorDebugType m_type;
        private readonly CorAppDomain m_appDomain;

        internal CorType(ICorDebugType type, CorAppDomain appDomain)
        {
            m_type = type;
            m_appDomain = appDomain;
        }

        /// <summary>The metadata type. Types are known by the interpreter's metadata (the fake types it gave out).</summary>
        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType
        {
            get
            {
                var fakeType = m_type as FakeType;
                if (fakeType == null)
                    throw new NotSupportedException("Only types given out by app domain " + m_appDomain.Id + "'s fake values can be read here.");
                return fakeType.Type;
            }
        }
    }
}

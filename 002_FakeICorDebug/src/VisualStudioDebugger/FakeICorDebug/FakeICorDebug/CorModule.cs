using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A module of the debuggee, whose classes are found by token.</summary>
    class CorModule
    {
        private readonly Module m_module;

        internal CorModule(Module module)
        {
            m_module = module;
        }

        public CorClass GetClassFromToken(int token)
        {
            return new CorClass(m_module.ResolveType(token));
        }
    }
}

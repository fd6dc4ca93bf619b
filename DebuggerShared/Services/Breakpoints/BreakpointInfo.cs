using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    /// <summary>A SolvaVex breakpoint that stops the debugger (a setter or a conditional breakpoint).</summary>
    public class BreakpointInfo : BreakpointInfoBase
    {
        public BreakpointInfo([NotNull] BreakpointIdentifier identifier) : base(identifier)
        {
        }

        public BreakpointInfo Clone() => CloneInfo<BreakpointInfo>();
    }
}

using EnvDTE;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>The debugger broke (a breakpoint, a step, an exception …).</summary>
    public class DebuggerEnterBreakModeArgs : DebugModeChangedEventArgs
    {
        public DebuggerEnterBreakModeArgs(dbgEventReason reason) : base(dbgDebugMode.dbgBreakMode, reason)
        {
        }
    }
}

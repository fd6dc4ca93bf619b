using EnvDTE;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>The debugger entered another mode (design, run or break).</summary>
    public class DebugModeChangedEventArgs : System.EventArgs
    {
        public DebugModeChangedEventArgs(dbgDebugMode newMode, dbgEventReason reason)
        {
            NewMode = newMode;
            Reason = reason;
        }

        public dbgDebugMode NewMode { get; }

        public dbgEventReason Reason { get; }
    }
}

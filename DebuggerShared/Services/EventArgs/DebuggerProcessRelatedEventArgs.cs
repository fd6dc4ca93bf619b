using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>Something happened to a process the debugger debugs (it was unloaded …).</summary>
    public class DebuggerProcessRelatedEventArgs : System.EventArgs
    {
        public DebuggerProcessRelatedEventArgs(IDebugProcess2 process)
        {
            Process = process;
        }

        public IDebugProcess2 Process { get; }
    }
}

using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public static class DebugProcessExtensions
    {
        /// <summary>The system's id of the debugged process.</summary>
        public static uint GetProcessID(this IDebugProcess2 process)
        {
            var id = new AD_PROCESS_ID[1];
            process.GetPhysicalProcessId(id);
            return id[0].dwProcessId;
        }
    }
}

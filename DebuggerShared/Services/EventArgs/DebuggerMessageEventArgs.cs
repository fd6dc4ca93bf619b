namespace DebuggerShared.Services.EventArgs
{
    /// <summary>A message the debugged program or the debugger (a tracepoint) wrote to the debug output.</summary>
    public class DebuggerMessageEventArgs : System.EventArgs
    {
        public DebuggerMessageEventArgs(string message, uint threadId, uint processId)
        {
            Message = message;
            ThreadId = threadId;
            ProcessId = processId;
        }

        public string Message { get; }

        public uint ThreadId { get; }

        public uint ProcessId { get; }
    }
}

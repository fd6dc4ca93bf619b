using System;
using System.Linq;
using DebuggerShared.Visualizer.Tracepoints;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>
    /// One message a tracepoint printed, as the tracepoints window lists it: the message, the call stack that followed it,
    /// the thread and process it came from and the tracepoint (by the revision number the message names).
    /// </summary>
    public class TracepointDisplayMessage
    {
        public TracepointDisplayMessage(string debuggerMessage, uint threadId, uint processId, TracepointsManager manager)
        {
            ThreadId = threadId;
            ProcessId = processId;
            Time = DateTime.Now;

            DebuggerExpressionGenerator.TryParse(debuggerMessage, out int revisionNumber, out string body, out string[] callStack);
            Tracepoint = manager.GetTracepointInfo(revisionNumber);
            Message = new TraceMessageDetails(revisionNumber, manager.InternString(body));
            if (callStack != null && callStack.Length > 0)
            {
                StackTrace = new StackTraceDetails(callStack.Select(manager.InternString).ToArray());
            }
        }

        public TraceMessageDetails Message { get; }

        /// <summary>The call stack printed with the message; null when there was none.</summary>
        public StackTraceDetails StackTrace { get; }

        /// <summary>The tracepoint that printed the message; null once it is gone.</summary>
        public TracepointInfo Tracepoint { get; }

        public uint ThreadId { get; }

        public uint ProcessId { get; }

        public DateTime Time { get; }
    }
}

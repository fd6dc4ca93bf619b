using System.IO;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    public static class TracepointMessageFormatter
    {
        /// <returns>How the tracepoints window names a tracepoint: where it stands, then its message as the user wrote it
        /// ("Order.cs, line 12: total is {total}").</returns>
        public static string GetTracepointDisplayText(TracepointInfo tracepoint)
        {
            string place = tracepoint.ActualLocation != null
                ? Path.GetFileName(tracepoint.ActualLocation.FilePath) + ", line " + tracepoint.ActualLocation.Location.Line
                : tracepoint.Location?.ToString();
            return place + ": " + tracepoint.RawMessage;
        }
    }
}

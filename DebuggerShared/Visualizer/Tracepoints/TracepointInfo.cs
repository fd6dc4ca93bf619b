using DebuggerShared.Services;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>A SolvaVex tracepoint: a breakpoint that does not stop and writes its message.</summary>
    public class TracepointInfo : BreakpointInfoBase
    {
        public TracepointInfo([NotNull] BreakpointIdentifier identifier) : base(identifier)
        {
        }

        /// <summary>False once the tracepoint was deleted or replaced by a newer revision.</summary>
        public bool IsAlive { get; set; }

        /// <summary>The message as the user wrote it (expressions in braces).</summary>
        public string RawMessage { get; set; }

        public string Condition { get; set; }

        public TracepointInfo Clone() => CloneInfo<TracepointInfo>();
    }
}

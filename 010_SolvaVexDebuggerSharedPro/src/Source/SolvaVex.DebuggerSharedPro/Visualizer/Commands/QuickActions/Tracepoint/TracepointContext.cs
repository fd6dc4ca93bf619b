/*
 * Wraps a TracepointInfo as a breakpoint-style context tagged SolvaVexContext.Tracepoint, so
 * tracepoint quick actions can receive it.
 */
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint
{
    public class TracepointContext : BreakpointContextBase<TracepointInfo>
    {
        public TracepointContext(TracepointInfo value) 
            : base(SolvaVexContext.Tracepoint, value)
        {
        }
    }
}

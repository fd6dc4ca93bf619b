/*
 * Defines breakpoint context data. A generic base carries a breakpoint info value alongside its
 * context kind, and BreakpointContext fixes that kind to Breakpoints.
 */
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint
{
    public abstract class BreakpointContextBase<TBreakpointInfo> : ContextData
        where TBreakpointInfo : BreakpointInfoBase
    {
        /// <summary>
        /// Has a public setter, so the carried breakpoint can be replaced after construction.
        /// </summary>
        public TBreakpointInfo Value { get; set; }

        protected BreakpointContextBase(SolvaVexContext solvaVexContext, TBreakpointInfo value) : base(solvaVexContext)
        {
            Value = value;
        }
    }

    public class BreakpointContext : BreakpointContextBase<BreakpointInfo>
    {
        public BreakpointContext(BreakpointInfo value) : base(SolvaVexContext.Breakpoints, value)
        {
        }
    }
}

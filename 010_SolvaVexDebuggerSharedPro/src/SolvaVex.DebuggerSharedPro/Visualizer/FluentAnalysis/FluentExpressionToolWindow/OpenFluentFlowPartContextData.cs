/*
 * Carries one FluentPart, possibly null, as the context for the fluent part commands, tagged with
 * SolvaVexContext.FluentPart.
 */
using DebuggerShared.Visualizer.Factory;

using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis
{
    public class OpenFluentFlowPartContextData : ContextData
    {
        private readonly FluentPart _fluentPart;

        public OpenFluentFlowPartContextData(FluentPart fluentPart)
            :base(SolvaVexContext.FluentPart)
        {
            _fluentPart = fluentPart;
        }

        public FluentPart Part => _fluentPart;
    }
}

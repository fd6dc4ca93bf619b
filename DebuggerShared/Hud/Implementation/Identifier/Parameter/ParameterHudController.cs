using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    /// <summary>Shows the value of each parameter of the method the debugger is stopped in, over the parameter.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ParameterHudController : InterLineHudVisualizationController
    {
        [ImportingConstructor]
        public ParameterHudController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, ParameterVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            return parseData.DebuggedCodeContext?.GetParameterList().Parameters.Select(p => (SyntaxNodeOrToken)p)
                   ?? Enumerable.Empty<SyntaxNodeOrToken>();
        }
    }
}

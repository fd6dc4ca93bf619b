using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud
{
    /// <summary>A HUD feature that shows its visualization over each node it picks in the code the debugger stopped in.</summary>
    public abstract class SimpleHudVisualizationController : HudVisualizationControllerBase
    {
        protected SimpleHudVisualizationController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization,
            IVisualizationCoordinator visualizationCoordinator, PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator, predictOrchestrator)
        {
        }

        /// <summary>The nodes to show the visualization over.</summary>
        protected abstract IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData);

        protected override void InitiateHudUpdate()
        {
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            if (parseData == null)
            {
                ClearAll();
                return;
            }
            UpdateCurrentTargets(GetNodes(parseData).Select(CreateTarget).ToImmutableHashSet());
        }
    }
}

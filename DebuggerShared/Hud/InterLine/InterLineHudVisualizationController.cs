using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>A HUD feature that shows an annotation between the lines, over each node it picks at the debugger's position.</summary>
    public abstract class InterLineHudVisualizationController : HudVisualizationControllerBase
    {
        protected InterLineHudVisualizationController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization,
            IVisualizationCoordinator visualizationCoordinator, PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator, predictOrchestrator)
        {
        }

        /// <summary>The nodes to annotate in the code the debugger stopped in.</summary>
        protected abstract IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData);

        protected override void InitiateHudUpdate()
        {
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            if (parseData == null)
            {
                ClearAll();
                return;
            }
            UpdateCurrentTargets(GetNodesImpl(parseData)
                .Where(node => VisualizationCoordinator == null || VisualizationCoordinator.CanVisualize(this, node))
                .Select(node => new VisualizationTarget(node, node.Span))
                .ToImmutableHashSet());
        }
    }
}

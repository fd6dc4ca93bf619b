using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.InterLine
{
    /// <summary>A HUD feature that shows an annotation between the lines, over each node it picks at the debugger's position
    /// that no other feature shows something over.</summary>
    public abstract class InterLineHudVisualizationController : SimpleHudVisualizationController
    {
        protected InterLineHudVisualizationController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization,
            IVisualizationCoordinator visualizationCoordinator, PredictOrchestrator predictOrchestrator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator, predictOrchestrator)
        {
        }

        /// <summary>The nodes to annotate in the code the debugger stopped in.</summary>
        protected abstract IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData);

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            return GetNodesImpl(parseData).Where(node => VisualizationCoordinator == null || VisualizationCoordinator.CanVisualize(this, node));
        }
    }
}

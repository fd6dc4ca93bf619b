using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.TextBackground;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>
    /// Makes the behaviour of a quick action that acts on a piece of code: while the action's menu item is highlighted,
    /// the code gets a background in the editor.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SingleSpanHighlightCodeBehaviorFactory
    {
        private readonly HoverTextBackgroundVisualization _visualization;

        [ImportingConstructor]
        public SingleSpanHighlightCodeBehaviorFactory(HoverTextBackgroundVisualization visualization)
        {
            _visualization = visualization;
        }

        /// <summary>The behaviour that highlights <paramref name="node"/>; null when there is no code to highlight.</summary>
        public ISolvaVexBehaviour Create(SyntaxNode node)
        {
            return node == null ? null : new SingleSpanHighlightCodeBehavior(_visualization, new VisualizationTarget(node, node.Span));
        }
    }
}

using DebuggerShared.Hud;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>Shows one target in a visualization while a menu item is highlighted, and takes it away after.</summary>
    public class SingleSpanHighlightCodeBehavior : ISolvaVexBehaviour
    {
        private readonly IHudVisualization _visualization;
        private readonly VisualizationTarget _target;

        public SingleSpanHighlightCodeBehavior(IHudVisualization visualization, VisualizationTarget target)
        {
            _visualization = visualization;
            _target = target;
        }

        public void OnHighlighted()
        {
            _visualization.Visualize(new[] { _target });
        }

        public void OnUnhighlighted()
        {
            _visualization.Clear(new[] { _target });
        }
    }
}

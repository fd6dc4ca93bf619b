using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.Suspendables
{
    public static class VisualizationCoordinatorExtensions
    {
        /// <summary>Whether <paramref name="controller"/>'s visualization may show <paramref name="nodeToVisualize"/>.</summary>
        public static bool CanVisualize(this IVisualizationCoordinator coordinator, IVisualizationController controller, SyntaxNodeOrToken nodeToVisualize)
        {
            return coordinator.CanVisualize(controller.GetType(), nodeToVisualize);
        }
    }
}

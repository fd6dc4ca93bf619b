using System.Collections.Generic;

namespace DebuggerShared.Visualizer.Suspendables
{
    /// <summary>Sets the coordinator up once every visualization controller exists.</summary>
    public interface IVisualizationCoordinatorInitializer
    {
        void Initialize(IEnumerable<IVisualizationController> visualizationControllerCollection);
    }
}

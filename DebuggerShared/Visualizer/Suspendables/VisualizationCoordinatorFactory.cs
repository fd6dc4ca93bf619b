using System;
using System.ComponentModel.Composition;

namespace DebuggerShared.Visualizer.Suspendables
{
    /// <summary>
    /// Hands the coordinator to the HUD controllers lazily: the coordinator is set up with all controllers, so a
    /// controller may not need it while MEF creates it.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualizationCoordinatorFactory
    {
        private readonly Lazy<IVisualizationCoordinator> _coordinator;

        [ImportingConstructor]
        public VisualizationCoordinatorFactory(Lazy<IVisualizationCoordinator> coordinator)
        {
            _coordinator = coordinator;
        }

        public IVisualizationCoordinator GetVisualizationCoordinator()
        {
            return _coordinator.Value;
        }
    }
}

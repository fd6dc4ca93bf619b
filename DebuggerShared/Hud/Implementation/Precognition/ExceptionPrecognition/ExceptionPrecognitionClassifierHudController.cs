using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>
    /// Marks in the code's own text the parts of the current statement that will throw (those the
    /// <see cref="ExceptionPrecognitionHudController"/> annotates).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionClassifierHudController : HudVisualizationControllerBase
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public ExceptionPrecognitionClassifierHudController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, ExceptionPrecognitionTextVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator,
            CompleteExpressionViewModelRepository repository)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            _repository = repository;
            _repository.ViewModelsUpdated += (s, e) => Initiate();
        }

        protected override void InitiateHudUpdate()
        {
            if (_debugController.GetUpdatedParseData() == null)
            {
                ClearAll();
                return;
            }
            UpdateCurrentTargets(ExceptionPrecognitionHudController.GetExceptionCausingExpressions(_repository.ActiveVisualizationViewModel)
                .Select(node => (SyntaxNodeOrToken)node)
                .Where(node => VisualizationCoordinator == null || VisualizationCoordinator.CanVisualize(this, node))
                .Select(CreateTarget)
                .ToImmutableHashSet());
        }
    }
}

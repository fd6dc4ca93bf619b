using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    /// <summary>
    /// Shows, over the statement the debugger is stopped at while its values are shown, the control that switches how
    /// the statement is shown: highlighted by SolvaVex, or with Visual Studio's own current-statement marker.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyJoystickController : InterLineHudVisualizationController
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyJoystickController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, SimplifyJoystickVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator,
            CompleteExpressionViewModelRepository repository)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            _repository = repository;
            _repository.ViewModelsUpdated += (s, e) => Initiate();
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            CompleteExpressionViewModel active = _repository.ActiveVisualizationViewModel;
            bool showsValues = _repository.CurrentDisplayType == StatementDisplayType.Highlight || _repository.CurrentDisplayType == StatementDisplayType.Evaluation;
            return active == null || active.IsEmpty || !showsValues
                ? Enumerable.Empty<SyntaxNodeOrToken>()
                : new[] { (SyntaxNodeOrToken)active.ExpressionBeingVisualized };
        }
    }
}

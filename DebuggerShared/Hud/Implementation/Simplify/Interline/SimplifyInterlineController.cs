using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    /// <summary>
    /// Shows the values of the statement the debugger is stopped at between the lines, over each part of it that has a
    /// value, while the statement's values are what the editor shows over it; shown again each time they are worked out again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimplifyInterlineController : InterLineHudVisualizationController
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyInterlineController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, SimplifyInterlineVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator,
            CompleteExpressionViewModelRepository repository)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            _repository = repository;
            _repository.ViewModelsUpdated += (s, e) => Reevaluate();
        }

        /// <summary>Works the shown values out again (the views of those shown before are bound to the former view models).</summary>
        public void Reevaluate()
        {
            ClearAll();
            Initiate();
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            CompleteExpressionViewModel active = _repository.ActiveVisualizationViewModel;
            bool showsValues = _repository.CurrentDisplayType == StatementDisplayType.Highlight || _repository.CurrentDisplayType == StatementDisplayType.Evaluation;
            return active == null || !showsValues
                ? Enumerable.Empty<SyntaxNodeOrToken>()
                : active.ValuesPresented.Select(v => (SyntaxNodeOrToken)v.Expression);
        }
    }
}

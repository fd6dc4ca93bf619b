using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>
    /// Foresees the exception the statement the debugger is stopped at will throw: shows, between the lines, the
    /// exception over each part of the statement whose value the statement values found to be a thrown exception
    /// (an invalid cast, an evaluation that threw).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionPrecognitionHudController : InterLineHudVisualizationController
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public ExceptionPrecognitionHudController(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, ExceptionPrecognitionVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, PredictOrchestrator predictOrchestrator,
            CompleteExpressionViewModelRepository repository)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator(), predictOrchestrator)
        {
            _repository = repository;
            _repository.ViewModelsUpdated += (s, e) => Initiate();
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            return GetExceptionCausingExpressions(_repository.ActiveVisualizationViewModel).Select(node => (SyntaxNodeOrToken)node);
        }

        /// <summary>The parts of the statement of <paramref name="viewModel"/> that throw, innermost first (none without one).</summary>
        public static IEnumerable<SyntaxNode> GetExceptionCausingExpressions(CompleteExpressionViewModel viewModel)
        {
            if (viewModel == null)
            {
                return Enumerable.Empty<SyntaxNode>();
            }
            List<SyntaxNode> throwing = viewModel.ValuesPresented.Where(IsThrownException).Select(v => v.Expression).ToList();
            // an outer part throws because an inner one did: the inner one is the offending expression
            return throwing.Where(node => !throwing.Any(inner => inner != node && node.Span.Contains(inner.Span))).ToList();
        }

        private static bool IsThrownException(ExpressionWithValue value)
        {
            return value.Value.RepresentsThrownException || value.Value is ImplicitlyThrownExceptionDataValue;
        }
    }
}

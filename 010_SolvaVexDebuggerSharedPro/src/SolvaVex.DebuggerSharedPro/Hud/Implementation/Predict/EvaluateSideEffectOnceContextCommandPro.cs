/*
 * Marks side effects as allowed for the expression the user acted on and for every expression
 * nested inside it. ExecuteImpl finds the presented value that matches the context in the active
 * visualization view model and takes its source span. It then records the symbol of each
 * side-effect-causing value whose expression lies inside that span in the allowed-side-effects
 * method repository. The constructor logs any exception instead of letting it escape.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.StatementVisualization;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict
{
    class EvaluateSideEffectOnceContextCommandPro : EvaluateSideEffectOnceContextCommand
    {
        private readonly PredictOrchestrator _predictOrchestrator;

        [ImportingConstructor]
        public EvaluateSideEffectOnceContextCommandPro(BreakStateAllowedSideEffectsMethodRepository methodRepository,
	        PredictOrchestrator predictOrchestrator, CompleteExpressionViewModelRepository viewModelsRepository) : base(methodRepository, viewModelsRepository)
        {
            try
            {
                _predictOrchestrator = predictOrchestrator;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Requires an active visualization view model whose ValuesPresented holds a value equal to
        /// context.Value, because First throws InvalidOperationException when nothing matches.
        /// </summary>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var activeViewModel = _viewModelsRepository.ActiveVisualizationViewModel;
            var spanToRefresh =
                activeViewModel.ValuesPresented.First(v => v.Value == context.Value).Expression.Span;
            // The span test also matches the selected expression itself, so its own side effect is
            // added along with those of nested calls. Values that are not SideEffectCausingValue
            // are dropped by OfType.
            foreach (var sideEffect in activeViewModel.ValuesPresented.Where(v => spanToRefresh.Contains(v.Expression.Span)).Select(v => v.Value).OfType<SideEffectCausingValue>())
            {
                _methodRepository.Add(sideEffect.Symbol);
            }
        }
    }
}

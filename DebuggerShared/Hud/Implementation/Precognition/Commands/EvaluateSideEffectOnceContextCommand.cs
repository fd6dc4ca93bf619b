using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    /// <summary>
    /// Evaluates, at this break, a method call that the statement values left unevaluated because it could change the
    /// debugged program: the subclass allows the methods, then the statement's values are worked out again.
    /// </summary>
    [InheritedExport(typeof(EvaluateSideEffectOnceContextCommand))]
    public abstract class EvaluateSideEffectOnceContextCommand : OzCommand<ExpressionTextAndValue>
    {
        protected readonly BreakStateAllowedSideEffectsMethodRepository _methodRepository;
        protected readonly CompleteExpressionViewModelRepository _viewModelsRepository;

        protected EvaluateSideEffectOnceContextCommand(BreakStateAllowedSideEffectsMethodRepository methodRepository,
            CompleteExpressionViewModelRepository viewModelsRepository)
        {
            _methodRepository = methodRepository;
            _viewModelsRepository = viewModelsRepository;
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.EvaluateSideEffectOnce;

        /// <summary>A call left unevaluated, among the values of the statement shown now.</summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return context.Value is SideEffectCausingValue && _viewModelsRepository.ActiveVisualizationViewModel != null;
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }
            base.Execute(parameter);
            _viewModelsRepository.RequestUpdate();
        }
    }
}

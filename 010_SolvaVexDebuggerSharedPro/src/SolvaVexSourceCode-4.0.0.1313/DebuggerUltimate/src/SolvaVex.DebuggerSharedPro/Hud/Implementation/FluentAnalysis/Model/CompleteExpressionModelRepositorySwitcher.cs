/*
 * Selects the display type of the shared CompleteExpressionViewModelRepository. Fluent wins while
 * fluent analysis is active, then Prediction while prediction is enabled, and otherwise Highlight.
 * The choice is made again on every state-change event.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    [Export(typeof(CompleteExpressionModelRepositorySwitcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompleteExpressionModelRepositorySwitcher : IStartable
    {
        /// <summary>
        /// These are field imports, filled after construction, which is why the subscriptions are
        /// made in Start and not in the constructor.
        /// </summary>
        [Import] private readonly CompleteExpressionViewModelRepository _repository;
        [Import] private readonly FluentPartState _fluentState;
        [Import] private readonly PredictOrchestrator _predictOrchestrator;

        [ImportingConstructor]
        public CompleteExpressionModelRepositorySwitcher()
        {
        }

        private void UpdateRepository()
        {

            // The checks run in priority order; each returns once a display type is set.
            if (_fluentState.Active)
            {
                _repository.SwitchDisplayType(StatementDisplayType.Fluent);
                return;
            }

            if (_predictOrchestrator.IsPredictEnabled)
            {
                _repository.SwitchDisplayType(StatementDisplayType.Prediction);
                return;
            }

            _repository.SwitchDisplayType(StatementDisplayType.Highlight);
        }

        public void Start()
        {
            // The handlers are never removed, so each additional Start call would add another
            // pair.
            _fluentState.ActiveStateChanged += (a, b) => UpdateRepository();
            _predictOrchestrator.PredictStatusChanged += (a, b) => UpdateRepository();
            // Runs once immediately so the repository is correct before any change event fires.
            UpdateRepository();
        }

        /// <summary>
        /// Never assigned, so it is always false.
        /// </summary>
        public bool CanWaitForIdle { get; }
    }
}

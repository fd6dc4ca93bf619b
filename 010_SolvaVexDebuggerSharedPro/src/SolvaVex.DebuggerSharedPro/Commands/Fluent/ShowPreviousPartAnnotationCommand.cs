/*
 * A MEF-exported, shared command that moves the selected fluent part back to its previous
 * destination, mirroring the next-annotation command. It is enabled only for the part currently
 * held in IFluentPartState, and the orchestrator receives the decremented index.
 */
using System;
using System.ComponentModel.Composition;

using DebuggerShared.Commands;
using DebuggerShared.Services.ErrorNotification;

using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;

using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShowPreviousPartAnnotationCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public ShowPreviousPartAnnotationCommand(
            IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState fluentPartState)
        {
            // Exceptions are logged without showing UI instead of escaping the MEF constructor.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",  e);
            }
        }

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext) => TelemetryAction.OpenFluentResultsPaneCommand;

        /// <summary>
        /// The lifted comparison 0 &lt; DestinationIndex is false for a null index, so a part with
        /// no index cannot step back. Index 2 enables a move to 1, and index 0 does not.
        /// DestinationCount must be non-null even though only the index is compared.
        /// </summary>
        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext) =>
            partContext?.Part != null &&
            _fluentPartState.SelectedPart != null &&
            _fluentPartState.SelectedPart.Equals(partContext.Part) &&
            _fluentPartState.SelectedPart.DestinationCount != null &&
            0 < _fluentPartState.SelectedPart.DestinationIndex;

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
                return;

            // The check guarantees a value of at least 1 here, so the index passed on is never
            // below 0.
            var destinationIndex = _fluentPartState.SelectedPart.DestinationIndex.GetValueOrDefault();

            _fluentOrchestrator.UpdateDestinationIndexForSelectedPart(destinationIndex - 1);
        }
    }
}

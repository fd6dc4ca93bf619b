/*
 * A MEF-exported, shared command that moves the selected fluent part on to its next destination.
 * It is enabled only when the context's part equals the part held by IFluentPartState and a next
 * destination exists. It writes the new index through the orchestrator, not into the part itself.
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
    internal class ShowNextPartAnnotationCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public ShowNextPartAnnotationCommand(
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

        /// <summary>
        /// Exposes the injected part state, which CanExecuteImpl and ExecuteImpl read through this
        /// property.
        /// </summary>
        public IFluentPartState FluentPartState => _fluentPartState;

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext) => TelemetryAction.OpenFluentResultsPaneCommand;

        /// <summary>
        /// A null DestinationIndex counts as 0. With DestinationCount 3, index 1 gives 2 &lt; 3 and
        /// the command is enabled, index 2 gives 3 &lt; 3 and it is disabled, and a null index
        /// enables a move to 1. A null DestinationCount disables the command.
        /// </summary>
        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext) =>
            partContext?.Part != null && 
            FluentPartState.SelectedPart != null &&
            FluentPartState.SelectedPart.Equals(partContext.Part) &&
            FluentPartState.SelectedPart.DestinationCount != null &&
            FluentPartState.SelectedPart.DestinationIndex.GetValueOrDefault() + 1 < FluentPartState.SelectedPart.DestinationCount.Value;

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
                return;

            // Null again becomes 0 here, which matches the check in CanExecuteImpl.
            var destinationIndex = FluentPartState.SelectedPart.DestinationIndex.GetValueOrDefault();

            _fluentOrchestrator.UpdateDestinationIndexForSelectedPart(destinationIndex + 1);
        }
    }
}

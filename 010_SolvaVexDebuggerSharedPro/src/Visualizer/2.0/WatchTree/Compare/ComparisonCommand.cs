/*
 * Exposes comparison as a shared MEF command. Given context data, it evaluates the lazy subject
 * and passes it, together with the chosen candidate, to the orchestrator that opens the comparison
 * window.
 */
using System;
using DebuggerShared.Services;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonCommand : OzCommand<ComparisonContextData>
    {
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public ComparisonCommand(ComparisonOrchestrator comparisonOrchestrator)
        {
            // An exception thrown here is logged without a notification UI and is not rethrown.
            try
            {
                _comparisonOrchestrator = comparisonOrchestrator;
            }
            catch (Exception exp)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exp, WarnOrErrorLevel.ErrorShowToUser);
            }
        }

        public override TelemetryAction GetTelemetryAction(ComparisonContextData context)
        {
            return TelemetryAction.Comparison;
        }

        protected override bool CanExecuteImpl(ComparisonContextData context)
        {
            // Always enabled; the only guard is the null check in ExecuteImpl.
            return true;
        }

        protected override void ExecuteImpl(ComparisonContextData context)
        {
            if (context == null)
            {
                return;
            }
            // Reading Subject.Value is what evaluates the lazy subject, so that cost is paid only
            // when the command runs.
            _comparisonOrchestrator.ShowComparisonWindow(context.Subject.Value, context.Candidate);
        }
    }
}

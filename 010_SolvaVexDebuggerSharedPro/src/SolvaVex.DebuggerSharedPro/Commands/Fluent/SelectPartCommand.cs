/*
 * A MEF-exported, shared command that makes a fluent part the selected one in the fluent
 * expression orchestrator. Before selecting, it asks the conflicting-debugger-options manager
 * whether a conflict exists. If one does, it calls FixConflicts(false) and leaves the selection
 * unchanged, so the command has to run again once the conflict is handled.
 */
using System;
using System.ComponentModel.Composition;

using DebuggerShared.Commands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;

using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;

using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class SelectPartCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly ConflictingDebuggerOptionsManager _conflictingDebuggerOptionsManager;

        [ImportingConstructor]
        public SelectPartCommand(
            IFluentExpressionOrchestrator fluentOrchestrator,
            ConflictingDebuggerOptionsManager conflictingDebuggerOptionsManager)
        {
            // Exceptions here are logged without showing UI instead of escaping the MEF
            // constructor.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _conflictingDebuggerOptionsManager = conflictingDebuggerOptionsManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",  e);
            }
        }

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext) => TelemetryAction.OpenFluentResultsPaneCommand;

        /// <summary>
        /// Only a context that carries a part can be selected.
        /// </summary>
        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext) => partContext?.Part != null;

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            // A null context or a null part exits silently.
            if (!CanExecuteImpl(partContext))
                return;
            if (_conflictingDebuggerOptionsManager.IsConflictDetected())
            {
                _conflictingDebuggerOptionsManager.FixConflicts(false);
                return;
            }
            _fluentOrchestrator.UpdateSelectedPart(partContext.Part);
        }
    }
}

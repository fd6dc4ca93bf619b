/*
 * Offers a context-menu action that adds a tracepoint on the setter of the selected property
 * through TracepointEditorWindowController. It is enabled only when the tracepoint editor is
 * closed, BreakpointOnPropertyHelper accepts the value and the expression can be evaluated later.
 * Execution requires the value to be a DebugValue and asks for the default message on a newly
 * created tracepoint.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddSetterTracepointContextCommand : ContextCommand
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly BreakpointOnPropertyHelper _helper;

        [ImportingConstructor]
        public AddSetterTracepointContextCommand(TracepointEditorWindowController controller, BreakpointOnPropertyHelper helper)
        {
            try
            {
                _controller = controller;
                _helper = helper;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.AddBreakpoint_OnSetProperty;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // Checks run left to right and stop at the first false one, so the helper and the
            // evaluability test are skipped while the editor is open.
            return !_controller.IsEditorOpen && _helper.IsValidForASetterBreakpoint(context.Value) && CanEvaluateExpressionInTheFuture(context);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // global:: starts name lookup at the root namespace, so the top-level DebuggerShared
            // namespace is used whatever the enclosing SolvaVex namespaces contain.
            var debugValue = context.Value as global::DebuggerShared.DebugValue;
            // Any value that is not a DebugValue, including null, ends here with an exception
            // before the controller is called.
            if (debugValue == null)
                throw new InvalidOperationException("The specified context does not contain a DebugValue!");

            _controller.AddSetterTracepoint(debugValue, useDefaultMessage: true, isNewlyCreated: true);
        }
    }
}

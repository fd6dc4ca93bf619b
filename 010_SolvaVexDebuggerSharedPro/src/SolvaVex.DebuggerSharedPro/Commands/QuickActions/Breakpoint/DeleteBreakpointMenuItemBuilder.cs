/*
 * Provides the "delete breakpoint" quick action, which has two parts. The menu item builder
 * chooses the header text from the kind of breakpoint in the context. The command removes that
 * breakpoint through the shared breakpoints manager. Both parts are shared MEF exports, so one
 * command instance serves every menu item.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Breakpoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<BreakpointContext>
    {
        [ImportingConstructor]
        public DeleteBreakpointMenuItemBuilder(DeleteBreakpointCommand command) : base(command)
        {
        }

        protected override string GetIcon(BreakpointContext context) => "QuickActions_RemoveBreakpoint";

        /// <summary>
        /// The kind is checked against Setter first and then Conditional; any other kind gets the
        /// generic header. The leading underscore marks the menu access key, so "_Delete" makes D
        /// the shortcut.
        /// </summary>
        protected override RichText GetHeader(BreakpointContext context)
        {
            if (context.Value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Setter))
            {
                return "_Delete Setter Breakpoint";
            }

            if (context.Value.AdditionalData.BreakpointKind.Equals(BreakpointInfoKind.Conditional))
            {
                return "_Delete Conditional Breakpoint";
            }

            return "_Delete Breakpoint";
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteBreakpointCommand : global::DebuggerShared.Commands.OzCommand<BreakpointContext>
    {
        private readonly BreakpointsManager _bpManager;

        [ImportingConstructor]
        public DeleteBreakpointCommand(BreakpointsManager bpManager)
        {
            try
            {
                _bpManager = bpManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(BreakpointContext context) => TelemetryAction.BreakpointRemove;

        /// <summary>
        /// Deletion is offered for any breakpoint context, with no state check.
        /// </summary>
        protected override bool CanExecuteImpl(BreakpointContext context)
        {
            return true;
        }

        /// <summary>
        /// The whole breakpoint info from the context goes to the manager, which does the removal.
        /// </summary>
        protected override void ExecuteImpl(BreakpointContext context)
        {
            _bpManager.DeleteBreakpoint(context.Value);
        }
    }
}

/*
 * Provides the "Delete Tracepoint" quick action for a tracepoint. The menu builder supplies the
 * icon and header, where the underscore marks the access key. The command asks TracepointsManager
 * to delete the breakpoint carried by the context. Deletion is disabled while the tracepoint
 * editor window is open, so no tracepoint is deleted while the editor holds one.
 */
using System;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.Visualizer;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteTracepointMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public DeleteTracepointMenuItemBuilder(DeleteTracepointCommand command) : base(command)
        {
        }

        protected override string GetIcon(TracepointContext context)
        {
            return "QuickActions_RemoveTracepoint";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            // A plain string is returned where RichText is expected, which relies on RichText
            // converting implicitly from string.
            return "_Delete Tracepoint";
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteTracepointCommand : OzCommand<TracepointContext>
    {
        /// <summary>
        /// Performs the deletion itself.
        /// </summary>
        private readonly TracepointsManager _tpManager;
        /// <summary>
        /// Consulted only to see whether the tracepoint editor is open.
        /// </summary>
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public DeleteTracepointCommand(TracepointsManager tpManager, TracepointEditorWindowController controller)
        {
            // Both parts come from MEF. Any exception during assignment is logged without an error
            // UI.
            try
            {
                _tpManager = tpManager;
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(TracepointContext context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.RemoveTracepoint;
        }

        protected override bool CanExecuteImpl(TracepointContext context)
        {
            // Requires the tracepoint to still be alive and the editor to be closed. While any
            // tracepoint is being edited, no tracepoint can be deleted from this menu.
            return context.Value.IsAlive && _controller.IsEditorOpen == false;
        }

        protected override void ExecuteImpl(TracepointContext context)
        {
            _tpManager.DeleteBreakpoint(context.Value);
        }
    }
}

/*
 * Provides the "Edit Tracepoint" quick action, which opens the tracepoint editor window for an
 * existing tracepoint. The builder supplies the icon and builds the header as RichText. The
 * command checks through TracepointEditorWindowController that the tracepoint is alive and is not
 * the one already being edited, then asks the controller to open the editor.
 */
using System;
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.Visualizer;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EditTracepointMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public EditTracepointMenuItemBuilder(EditTracepointCommand command) : base(command)
        {
        }

        protected override string GetIcon(TracepointContext context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            // The header is built as an explicit RichText with one fragment; the underscore marks
            // E as the access key.
            return new RichText(new RichTextFragment("_Edit Tracepoint"));
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EditTracepointCommand : OzCommand<TracepointContext>
    {
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public EditTracepointCommand(TracepointEditorWindowController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(TracepointContext context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.TracepointEdit;
        }

        protected override bool CanExecuteImpl(TracepointContext context)
        {
            // Read once so that both checks below use the same edited breakpoint.
            TracepointInfo currentlyEditedBreakpoint = _controller.CurrentlyEditedBreakpoint;
            // The command is enabled when nothing is being edited, or when the edited tracepoint
            // has a different revision number. A tracepoint whose revision number matches the one
            // in the editor disables it.
            return context.Value.IsAlive
                   && (currentlyEditedBreakpoint == null
                       || TracepointAdditionalData.IsSameRevisionNumber(currentlyEditedBreakpoint, context.Value) == false);
        }

        protected override void ExecuteImpl(TracepointContext context)
        {
            // isNewlyCreated is false because this opens a tracepoint that already exists rather
            // than one just added.
            _controller.OpenEditor(context.Value, isNewlyCreated: false);
        }
    }
}

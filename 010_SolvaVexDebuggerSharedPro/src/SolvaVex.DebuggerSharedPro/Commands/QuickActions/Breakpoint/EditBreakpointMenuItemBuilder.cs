/*
 * Provides "edit breakpoint" quick actions that open a breakpoint in its editor window. The
 * generic builder and command are marked not discoverable, so MEF exports only the closed
 * subclasses. Each subclass binds one editor controller and view model pair, conditional or
 * setter, and gives its own header. Whichever builder is chosen, execution goes to that
 * controller's OpenEditor, and only while the controller has no breakpoint open.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Breakpoint
{
    /// <summary>
    /// Generic base; the closed subclasses below supply the controller and view model types and can
    /// override the header.
    /// </summary>
    [PartNotDiscoverable]
    public class EditBreakpointMenuItemBuilder<TController, TViewModel> : OzCommandMenuItemBuilder<BreakpointContext>
        where TController : BreakpointEditorWindowControllerBase<BreakpointInfo, TViewModel>
        where TViewModel : BreakpointViewModelBase<BreakpointInfo>
    {
        [ImportingConstructor]
        public EditBreakpointMenuItemBuilder(EditBreakpointCommand<TController, TViewModel> command) : base(command)
        {
        }

        protected override string GetIcon(BreakpointContext context) => "QuickActions_Breakpoint";

        protected override RichText GetHeader(BreakpointContext context) => new RichText(new RichTextFragment("_Edit Breakpoint"));
    }

    /// <summary>
    /// Generic command that holds one editor controller of type TController and asks it to open the
    /// breakpoint.
    /// </summary>
    [PartNotDiscoverable]
    public class EditBreakpointCommand<TController, TViewModel> : global::DebuggerShared.Commands.OzCommand<BreakpointContext>
        where TController : BreakpointEditorWindowControllerBase<BreakpointInfo, TViewModel>
        where TViewModel : BreakpointViewModelBase<BreakpointInfo>
    {
        private readonly TController _controller;

        [ImportingConstructor]
        public EditBreakpointCommand(TController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(BreakpointContext context) => TelemetryAction.BreakpointEdit;

        /// <summary>
        /// Disabled while this controller is already editing a breakpoint, so each editor type
        /// holds at most one breakpoint at a time.
        /// </summary>
        protected override bool CanExecuteImpl(BreakpointContext context) =>
            _controller.CurrentlyEditedBreakpoint == null;

        /// <summary>
        /// isNewlyCreated: false tells the controller it is editing an existing breakpoint, not one
        /// just added.
        /// </summary>
        protected override void ExecuteImpl(BreakpointContext context)
        {
            _controller.OpenEditor(context.Value, isNewlyCreated: false);
        }
    }

    /// <summary>
    /// Conditional variant: its command is bound to the conditional editor controller, and it has
    /// its own header.
    /// </summary>
    [Export]
    public class ConditionalEditBreakpointMenuItemBuilder : EditBreakpointMenuItemBuilder<ConditionalBreakpointEditorWindowController, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalEditBreakpointMenuItemBuilder(ConditionalCommand command) : base(command)
        {
        }

        protected override RichText GetHeader(BreakpointContext context) => new RichText(new RichTextFragment("_Edit Conditional Breakpoint"));
    }

    [Export]
    public class ConditionalCommand : EditBreakpointCommand<ConditionalBreakpointEditorWindowController, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalCommand(ConditionalBreakpointEditorWindowController controller) : base(controller)
        {
        }
    }

    /// <summary>
    /// Setter variant: its command is bound to the setter breakpoint window controller, and it has
    /// its own header.
    /// </summary>
    [Export]
    public class SetterEditBreakpointMenuItemBuilder : EditBreakpointMenuItemBuilder<SetterBreakpointWindowController, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterEditBreakpointMenuItemBuilder(SetterCommand command) : base(command)
        {
        }

        protected override RichText GetHeader(BreakpointContext context) => new RichText(new RichTextFragment("_Edit Setter Breakpoint"));
    }

    [Export]
    public class SetterCommand : EditBreakpointCommand<SetterBreakpointWindowController, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterCommand(SetterBreakpointWindowController controller) : base(controller)
        {
        }
    }
}

using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context {
    /// <summary>
    /// context command to modify a tracepoint on a properties setter
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class EditSetterTracepointContextCommand : ContextCommand {
        private readonly TracepointEditorWindowController _controller;
        private readonly BreakpointOnPropertyHelper _helper;
        private readonly TracepointsManager _manager;

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="controller">controller for the add tracepoint window</param>
        /// <param name="helper">the helper class to use</param>
        /// <param name="manager">the manager of setter tracepoints</param>
        [ImportingConstructor]
        public EditSetterTracepointContextCommand(TracepointEditorWindowController controller, BreakpointOnPropertyHelper helper, TracepointsManager manager) {
            // Any exception while storing the imports is logged without showing the error
            // notification UI, so the constructor itself never throws.
            try {
                _controller = controller;
                _helper = helper;
                _manager = manager;
            } catch (System.Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
            }
        }
        #endregion

        /// <summary>
        /// Returns the <see cref="TelemetryAction"/> associated with the command
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>the telemetry action</returns>
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) {
            return TelemetryAction.EditSetterTracepointContextCommand;
        }

        /// <summary>
        /// Does the given context support this command
        /// </summary>
        /// <param name="context">The command context</param>
        /// <returns>if the command can be executed</returns>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context) {
            // Checks for an existing tracepoint through the manager, while ExecuteImpl looks it up
            // through the controller. Both must find it before the editor opens.
            return _manager.BreakpointExistsOnProperty<TracepointAdditionalData>(context.Value);
        }


        /// <summary>
        /// executes the command
        /// </summary>
        /// <param name="context">The command context</param>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // A context value that is not a DebugValue ends the command without opening the
            // editor.
            var propertyDebugValue = context.Value as DebugValue;
            if (propertyDebugValue == null)
            {
                return;
            }

            if (!_helper.IsValidForASetterBreakpoint(propertyDebugValue))
            {
                return;
            }

            var location = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(propertyDebugValue), 1, 1);
            // The returned info serves only as an existence check; none of its fields are passed
            // on below.
            var tracepoint = _controller.GetTracepointInfoOnLocation(location);

            if (tracepoint == null)
            {
                return;
            }

            // The editor is opened from the property value alone, with both flags set to false.
            _controller.AddSetterTracepoint(propertyDebugValue, false, false);
        }
    }
}

using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context {
    /// <summary>
    /// Context command for editing an existion breakpoint on a propertier setter
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class EditSetterBreakpointContextCommand : ContextCommand {
        private readonly SetterBreakpointWindowController _windowController;
        private readonly BreakpointOnPropertyHelper _helper;
        private readonly BreakpointsManager _manager;

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="windowController">the window controller for modifying a setter breakpoint</param>
        /// <param name="helper">helper class for breakpoint manipulation</param>
        /// <param name="manager">the breakpoints manager to use</param>
        [ImportingConstructor]
        public EditSetterBreakpointContextCommand(SetterBreakpointWindowController windowController, BreakpointOnPropertyHelper helper, BreakpointsManager manager) {
            // Any exception while storing the imports is logged without showing the error
            // notification UI, so MEF still receives an instance.
            try {
                _windowController = windowController;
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
            return TelemetryAction.EditSetterBreakpointContextCommand;
        }

        /// <summary>
        /// determines if the command can be executed - that there is a breakpoint on the propertier setter
        /// </summary>
        /// <param name="context">The command context</param>
        /// <returns>if the command can be executed</returns>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context) {
            // Checks for a setter breakpoint through the manager, while ExecuteImpl looks it up
            // through the window controller. Both must agree for the command to have any effect.
            return _manager.BreakpointExistsOnProperty<SetterBreakpointAdditionalData>(context.Value);
        }

        /// <summary>
        /// Performs the command
        /// </summary>
        /// <param name="context">The command context</param>
        protected override void ExecuteImpl(ExpressionTextAndValue context) {
            // A context value that is not a DebugValue ends the command without opening any
            // window.
            var propertyDebugValue = context.Value as DebugValue;
            if (propertyDebugValue == null) {
                return;
            }

            if (!_helper.IsValidForASetterBreakpoint(propertyDebugValue)) {
                return;
            }

            var location = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(propertyDebugValue), 1, 1);
            // The lookup goes through the window controller rather than the manager. A null result
            // means there is no breakpoint for this setter, and no window is opened.
            var breakpoint = _windowController.GetBreakpointOnLocation(location);

            if (breakpoint == null) {
                return;
            }

            // The window receives the property value and the existing breakpoint's user-defined
            // condition, not the breakpoint object itself.
            _windowController.AddSetterBreakpoint(propertyDebugValue, false, breakpoint.AdditionalData.UserDefinedCondition);
        }
    }
}

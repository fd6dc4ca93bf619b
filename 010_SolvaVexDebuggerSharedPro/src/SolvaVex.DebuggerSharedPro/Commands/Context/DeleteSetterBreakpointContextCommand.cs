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
    /// Context command for removing a setter breakpoint
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteSetterBreakpointContextCommand : ContextCommand {
        private readonly BreakpointsManager _manager;
        private readonly BreakpointOnPropertyHelper _helper;

        #region Constructor

        /// <summary>
        /// Default constructor  
        /// </summary>
        /// <param name="manager">the breakpoints manager to use</param>
        /// <param name="helper">the helper class for breakpoint manipulation</param>
        [ImportingConstructor]
        public DeleteSetterBreakpointContextCommand(BreakpointsManager manager, BreakpointOnPropertyHelper helper) {
            // Any exception while storing the imports is logged without showing the error
            // notification UI, so MEF still gets an instance instead of a failed composition.
            try {
                _manager = manager;
                _helper = helper;
            } catch (System.Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
            }
        }
        #endregion

        /// <summary>
        /// Returns the <see cref="TelemetryAction"/> associated with the command
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>the telemetry action id</returns>
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) {
            return TelemetryAction.DeleteSetterBreakpointContextCommand;
        }

        /// <summary>
        /// Can the command be executed?  Determined by if there is a breakpoint on the property
        /// </summary>
        /// <param name="context">the command context</param>
        /// <returns>if the command can be executed</returns>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context) {
            // Only asks whether a breakpoint with setter additional data exists for the value.
            // ExecuteImpl repeats its own checks and returns silently if any of them fails.
            return _manager.BreakpointExistsOnProperty<SetterBreakpointAdditionalData>(context.Value);
        }

        /// <summary>
        /// executed the delete command
        /// </summary>
        /// <param name="context">The command context</param>
        protected override void ExecuteImpl(ExpressionTextAndValue context) {
            // A context value of any other type ends the command with no effect.
            var propertyDebugValue = context.Value as DebugValue;
            if (propertyDebugValue == null) {
                return;
            }

            if (!_helper.IsValidForASetterBreakpoint(propertyDebugValue)) {
                return;
            }

            var location = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(propertyDebugValue), 1, 1);
            var breakpoint = _manager.GetBreakpointOnLocation(location);

            if (breakpoint == null) {
                return;
            }

            // Only the breakpoint returned for this exact location is removed.
            _manager.DeleteBreakpoint(breakpoint);
        }
    }
}

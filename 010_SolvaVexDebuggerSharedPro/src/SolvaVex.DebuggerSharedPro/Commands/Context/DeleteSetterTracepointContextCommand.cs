using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Tracepoints;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context {
    /// <summary>
    /// Context command to delete a tracepoint on a property's setter
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteSetterTracepointContextCommand : ContextCommand {
        private readonly TracepointsManager _manager;
        private readonly BreakpointOnPropertyHelper _helper;

        #region Constructor

        /// <summary>
        /// Default constructor 
        /// </summary>
        /// <param name="manager">the manager with which to add the breakpoint</param>
        /// <param name="helper">The helper class for adding breakpoints</param>
        [ImportingConstructor]
        public DeleteSetterTracepointContextCommand(TracepointsManager manager, BreakpointOnPropertyHelper helper) {
            // Any exception while storing the imports is logged without showing the error
            // notification UI, so the constructor itself never throws.
            try {
                _manager = manager;
                _helper = helper;
            } catch (System.Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
            }
        }
        #endregion

        /// <summary>
        ///     Returns the <see cref="TelemetryAction" /> associated with the command
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>The menu item header text</returns>
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) {
            return TelemetryAction.DeleteSetterTracepoint;
        }

        /// <summary>
        /// determines if the command can be executed - that there is a tracepoint on the property setter
        /// </summary>
        /// <param name="context">The command context</param>
        /// <returns>if the command can be executed</returns>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context) {
            // The type argument selects tracepoint additional data. Even when this returns true,
            // ExecuteImpl rechecks every step before deleting.
            return _manager.BreakpointExistsOnProperty<TracepointAdditionalData>(context.Value);
        }

        /// <summary>
        /// executes the command
        /// </summary>
        /// <param name="context">The command context</param>
        protected override void ExecuteImpl(ExpressionTextAndValue context) {
            // A context value that is not a DebugValue ends the command with no effect.
            var propertyDebugValue = context.Value as DebugValue;
            if (propertyDebugValue == null) {
                return;
            }

            if (!_helper.IsValidForASetterBreakpoint(propertyDebugValue)) {
                return;
            }

            var location = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(propertyDebugValue), 1, 1);
            // FirstOrDefault takes the first tracepoint at this location. If several share it,
            // only that one is deleted. If there are none, the command stops at the null check.
            var breakpoint = _manager.Items.FirstOrDefault(bp => bp.Location.Equals(location));

            if (breakpoint == null) {
                return;
            }

            // Deletion goes through the manager with the instance that was found, not with the
            // location.
            _manager.DeleteBreakpoint(breakpoint);
        }
    }
}

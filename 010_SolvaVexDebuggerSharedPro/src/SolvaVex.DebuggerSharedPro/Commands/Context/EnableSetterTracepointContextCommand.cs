using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Context {
    /// <summary>
    /// context command to enable a tracepoint on a property setter
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class EnableSetterTracepointContextCommand : ContextCommand
    {
        private readonly TracepointsManager _manager;
        private readonly BreakpointOnPropertyHelper _helper;

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="manager">the tracepoint manager to use</param>
        /// <param name="helper">the helper class</param>
        [ImportingConstructor]
        public EnableSetterTracepointContextCommand(TracepointsManager manager, BreakpointOnPropertyHelper helper)
        {
            // Any exception while storing the imports is logged without showing the error
            // notification UI, so the constructor itself never throws.
            try
            {
                _manager = manager;
                _helper = helper;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.Error);
            }
        }
        #endregion

        /// <summary>
        ///     Returns the <see cref="TelemetryAction" /> associated with the command
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>The menu item header text</returns>
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.EnableSetterTracepointContextCommand;
        }

        /// <summary>
        /// determines if the command can be executed (that a tracepoint exists for the property)
        /// </summary>
        /// <param name="context">The command context</param>
        /// <returns>if the command can be executed</returns>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // The type argument selects tracepoint additional data. The enabled state is checked
            // only in ExecuteImpl, so the item can appear for a tracepoint that is already on.
            return _manager.BreakpointExistsOnProperty<TracepointAdditionalData>(context.Value);
        }


        /// <summary>
        /// performs the command
        /// </summary>
        /// <param name="context">The command context</param>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // A context value that is not a DebugValue ends the command with no effect.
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
            // If several tracepoints share this location, only the first is considered.
            var breakpoint = _manager.Items.FirstOrDefault(bp => bp.Location.Equals(location));

            if (breakpoint == null)
            {
                return;
            }

            // An already enabled tracepoint is skipped, so the manager is asked to change state
            // only when needed.
            if (breakpoint.Enabled)
            {
                return;
            }

            // Passing true enables by identifier; the disable command passes false.
            _manager.EnableBreakpoint(breakpoint.Identifier, true);
        }
    }
}

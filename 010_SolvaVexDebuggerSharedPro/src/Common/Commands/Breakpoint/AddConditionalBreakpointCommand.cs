/*
 * Adds a conditional breakpoint at the debugger's current location. ExecuteImpl asks the
 * DebugController for fresh parse data and passes the file path, line and column to the
 * conditional breakpoint editor controller. The condition it passes is the context's expression
 * text joined to its condition. The command is a shared MEF export. Its controller is kept in a
 * static field so the static CreateConditionalBreakpoint can be called without an instance, but
 * only after the constructor has run.
 */
using System;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using DebuggerShared.Commands;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.Breakpoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddConditionalBreakpointCommand : OzCommand<AddConditionalBreakpointContextData>
    {

        private readonly DebugController _debugController;
        /// <summary>
        /// Static but assigned by the instance constructor; CreateConditionalBreakpoint depends on
        /// this assignment having happened.
        /// </summary>
        private static ConditionalBreakpointEditorWindowController _conditionalBreakpointController;

        [ImportingConstructor]
        public AddConditionalBreakpointCommand(DebugController debugController,
            ConditionalBreakpointEditorWindowController conditionalBreakpointController)
        {
            try
            {
                _debugController = debugController;
                _conditionalBreakpointController = conditionalBreakpointController;
            }
            catch (Exception e)
            {
                // Any exception here is logged as a handled error without showing the notification
                // UI, and construction still completes.
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, global::DebuggerShared.Services.ErrorNotification.WarnOrErrorLevel.HandledError);
            }
        }

        public override TelemetryAction GetTelemetryAction(AddConditionalBreakpointContextData context)
        {
            return TelemetryAction.AddConditionalBreakpoint;
        }

        protected override bool CanExecuteImpl(AddConditionalBreakpointContextData context)
        {
            // Only null blocks execution; empty strings for either value still allow the command
            // to run.
            return context.ExpressionText != null && context.Condition != null;
        }

        protected override void ExecuteImpl(AddConditionalBreakpointContextData context)
        {
            var parseData = _debugController.GetUpdatedParseData();

            // The two parts are joined with no separator, so ExpressionText "x.Count" and
            // Condition " > 5" give "x.Count > 5"; any spacing must already be in the context
            // values.
            CreateConditionalBreakpoint(parseData.ParsedFilePath, parseData.DebuggerLocation.Line, parseData.DebuggerLocation.Column, context.ExpressionText + context.Condition);
        }

        public static void CreateConditionalBreakpoint(string file, int line, int column, string condition)
        {
            // Every breakpoint created here passes the same final true argument to the controller.
            _conditionalBreakpointController.AddConditionalBreakpoint(file, line, column, condition, true);
        }
    }
}

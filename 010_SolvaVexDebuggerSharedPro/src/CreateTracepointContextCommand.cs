/*
 * Adds a tracepoint at the debugger's current file, line and column whose message prints the
 * selected expression's value. It is enabled when the tracepoint editor is closed, the value does
 * not represent a type and the expression can be evaluated later. ExecuteImpl takes the location
 * from DebugController's parse data and passes a FileBreakpointLocation, a new default
 * TracepointAdditionalData and the message to TracepointEditorWindowController.AddTracepoint.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointContextCommand : ContextCommand
    {
        private readonly DebugController _debugController;
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public CreateTracepointContextCommand(DebugController debugController, TracepointEditorWindowController controller)
        {
            try
            {
                _debugController = debugController;
                _controller = controller;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.AddTracepoint_Self;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // && stops at the first false check, so the value and evaluability tests are skipped
            // while the editor is open.
            return !_controller.IsEditorOpen && DebugValueDoesNotRepresentType(context.Value)
             && CanEvaluateExpressionInTheFuture(context);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // The location is read when the command runs, so the tracepoint goes where the
            // debugger is stopped at that moment.
            var breakLineData = _debugController.GetUpdatedParseData();
            string testWithHashtag = context.ExpressionText.ShortenStringByRemovingDebuggerTypeProxy();
            // Doubled braces in the interpolated string emit literal braces: display name Count
            // with expression list.Count gives "Count: {list.Count}". In a Visual Studio
            // tracepoint message, text inside braces is evaluated and printed.
            _controller.AddTracepoint(new FileBreakpointLocation(breakLineData.ParsedFilePath, breakLineData.DebuggerLocation.Line, breakLineData.DebuggerLocation.Column),
                                            new TracepointAdditionalData(),
                                            $"{context.DisplayName}: {{{testWithHashtag}}}",
                                            true);
        }
    }
}

/*
 * Creates a tracepoint at the caret and pre-fills its message with the selected text or with the
 * expression under the caret. The builder chooses its header, highlight and priority with the same
 * CanSuggestInitialMessage test the command uses to build the message, so the label matches the
 * resulting message. The command is enabled only while the tracepoint editor is closed, the caret
 * is inside an executable block, the C# language service accepts a breakpoint there, and no
 * tracepoint already sits on the validated line.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common.Interop;
using SafeDebuggerShared.Services.Telemetries;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointHereQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        private readonly SingleSpanHighlightCodeBehaviorFactory _singleSpanHighlightBehaviorFactory;

        [ImportingConstructor]
        public CreateTracepointHereQuickActionMenuItemBuilder(CreateTracepointHereQuickActionCommand command, SingleSpanHighlightCodeBehaviorFactory singleSpanHighlightBehaviorFactory) : base(command)
        {
            try
            {
                _singleSpanHighlightBehaviorFactory = singleSpanHighlightBehaviorFactory;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        /// <summary>
        /// A text selection takes precedence over the expression under the caret, and when neither
        /// applies the generic "Create Tracepoint here" header is shown.
        /// </summary>
        protected override RichText GetHeader(CaretContextData context)
        {
            if (context.HasTextSelection) return MakeHeader("_Trace value of {0}", false, context.TextSelection);
            return CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context)
                ? MakeHeader("_Trace value of {0}", false, context.ExpressionText)
                : MakeHeader("Create _Tracepoint here");
        }

        /// <summary>
        /// A highlight is returned only in the expression-based case; the selection and generic
        /// cases get null.
        /// </summary>
        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return context.HasTextSelection || !CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context)
                ? null
                : _singleSpanHighlightBehaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            // Priority does not look at the text selection, so a selection whose caret expression
            // cannot be suggested still drops to Basic.
            if (!CreateTracepointHereQuickActionCommand.CanSuggestInitialMessage(context))
            {
                return MenuItemPriority.Basic;
            }

            return MenuItemPriority.DebuggerSharedCommonTasks;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointHereQuickActionCommand : OzCommand<CaretContextData>
    {
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public CreateTracepointHereQuickActionCommand(TracepointEditorWindowController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// A caret on the name being declared, such as x in var x = 5, sits on a
        /// VariableDeclaratorSyntax and gets no suggested message.
        /// </summary>
        public static bool CanSuggestInitialMessage(CaretContextData context)
        {
            return context.CanEvaluateExpressionUnderCaret() && !(context.NodeUnderCaret is VariableDeclaratorSyntax);
        }

        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.AddTracePointHere;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            var buffer = IVsTextManagerExtensions.GetActiveBuffer();
            TextSpan span;

            // span is read only after the && chain has run CanCreateBreakpointAtLocation, which
            // also satisfies definite assignment. iStartLine is zero-based, so adding one gives
            // the one-based line used for the tracepoint lookup.
            return !_controller.IsEditorOpen && context.IsInsideExecutableBlock &&
                   CanCreateBreakpointAtLocation(context.CaretLocation, buffer, out span) &&
                   _controller.GetTracepointOnLine(context.CurrentFileFullPath, span.iStartLine + 1) == null;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            // A selection such as a.B becomes "a.B: {a.B}"; without a selection the message comes
            // from the caret expression and may be empty.
            var message = context.HasTextSelection
                ? $"{context.TextSelection}: {{{context.TextSelection}}}"
                : CreateTracepointMessageForExpressionUnderCaret(context);

            // The tracepoint is placed at the caret's own line and column, not at the start of the
            // validated span.
            _controller.AddTracepoint(new FileBreakpointLocation(context.CurrentFileFullPath, context.CaretLocation.Line, context.CaretLocation.Column), new TracepointAdditionalData(), message, true);
        }

        private static string CreateTracepointMessageForExpressionUnderCaret(CaretContextData context)
        {
            if (!CanSuggestInitialMessage(context))
            {
                return string.Empty;
            }

            return $"{context.ExpressionText}: {{{context.ExpressionText}}}";
        }

        private static bool CanCreateBreakpointAtLocation(SolvaVex.Infrastructure.Common.Services.DebuggerPosition position, IVsTextBuffer buffer, out TextSpan span)
        {
            var debugInfo = VisualStudioServices.CSharpLanguageDebugInfo;
            
            // The interop call returns the validated span through a one-element array.
            var result = new TextSpan[1];
            bool bval = HResult.Succeeded(debugInfo.ValidateBreakpointLocation(buffer, position.Line - 1, position.Column - 1, result));
            // The span is handed back even when validation fails, and the caller uses it only when
            // the method returns true.
            span = result[0];
            return bval;
        }

    }
}

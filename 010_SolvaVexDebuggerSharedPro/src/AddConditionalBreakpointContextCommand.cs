/*
 * Offers a context-menu action that adds a conditional breakpoint whose condition is that the
 * selected expression equals its current value. CanExecuteImpl gates the action on the context
 * kind, the value, its type's attributes, whether the expression can be evaluated later and the
 * editor window state. ExecuteImpl reads the file, line and column from DebugController and passes
 * them, with the text from CreatePredicateForValue, to
 * AddConditionalBreakpointCommand.CreateConditionalBreakpoint. When the value converts to a code
 * literal, the condition compares the expression directly; otherwise it compares ToString() texts.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Commands.Breakpoint;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Strings;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddConditionalBreakpointContextCommand : ContextCommand
    {
        /// <summary>
        /// Supplies the parse data that gives the breakpoint location at execution time.
        /// </summary>
        private readonly DebugController _debugController;
        /// <summary>
        /// Only its IsEditorOpen flag is read here; the action is disabled while that editor is
        /// open.
        /// </summary>
        private readonly ConditionalBreakpointEditorWindowController _controller;

        [ImportingConstructor]
        public AddConditionalBreakpointContextCommand(DebugController debugController, ConditionalBreakpointEditorWindowController controller)
        {
            try
            {
                _debugController = debugController;
                _controller = controller;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.AddConditionalBreakpoint;
        }

        /// <summary>
        /// All five checks must hold, and &amp;&amp; stops at the first false one, so later checks
        /// (including the attribute lookup) are skipped for WatchInOut contexts or type values.
        /// </summary>
        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return context.SolvaVexContext != SolvaVexContext.WatchInOut &&
                   DebugValueDoesNotRepresentType(context.Value) &&
                   !HasDebuggerDisplayAttributes(context) &&
                   CanEvaluateExpressionInTheFuture(context) &&
                   !_controller.IsEditorOpen;
        }

        // A type with [DebuggerDisplay] shows another text than its ToString(), so no condition can be built from what is shown.
        private static bool HasDebuggerDisplayAttributes(ExpressionTextAndValue context)
        {
            // Prefers the concrete runtime type and falls back to the declared type; when both are
            // null the method reports no attribute.
            ITypeSymbol type = context.Value.GetConcreteType() ?? context.Value.GetDeclaredType();
            // Attributes are matched by simple class name only, so any attribute class named
            // DebuggerDisplayAttribute counts, whatever its namespace.
            return type != null && System.Linq.Enumerable.Any(type.GetAttributes(),
                attribute => attribute.AttributeClass?.Name == nameof(System.Diagnostics.DebuggerDisplayAttribute));
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // The breakpoint goes at the parsed file path and the debugger line and column
            // returned when the command runs.
            var breakLineData = _debugController.GetUpdatedParseData();
            string predicate = CreatePredicateForValue(context);
            AddConditionalBreakpointCommand.CreateConditionalBreakpoint(breakLineData.ParsedFilePath,
                breakLineData.DebuggerLocation.Line, breakLineData.DebuggerLocation.Column, predicate);
        }

        public static string CreatePredicateForValue(ExpressionTextAndValue context)
        {
            // Example: if the converter yields the literal 5 for expression a + b, the result is
            // "(a + b) == 5"; the parentheses keep operators inside the expression from binding
            // with ==.
            if (!DataValueToCodeLiteralConverter.TryConvertToText(context.Value, out string value))
            {
                var cleanText =
                    context.ExpressionText.ShortenStringByRemovingDebuggerTypeProxy();

                // The value's ToString() text is inserted unchanged after ==, so the condition
                // only compiles if that text is itself valid code.
                string valueString = context.Value.GetToString();
                return $"({cleanText}).ToString() == {valueString}";
            }

            var expression = context.ExpressionText.ShortenStringByRemovingDebuggerTypeProxy();
            return $"({expression}) == {value}";
        }
    }
}

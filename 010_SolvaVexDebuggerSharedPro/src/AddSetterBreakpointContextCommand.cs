/*
 * Offers a context-menu action that sets a breakpoint on the setter of the selected property, with
 * a condition on the value being assigned. CanExecuteImpl requires the setter breakpoint editor to
 * be closed and BreakpointOnPropertyHelper to accept the value. ExecuteImpl requires the value to
 * be a DebugValue and passes it, with the condition from CreatePredicateForValue, to
 * SetterBreakpointWindowController.AddSetterBreakpoint.
 */
#region

using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Strings;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddSetterBreakpointContextCommand : ContextCommand
    {
        private readonly SetterBreakpointWindowController _windowController;
        private readonly BreakpointOnPropertyHelper _helper;

        [ImportingConstructor]
        public AddSetterBreakpointContextCommand(SetterBreakpointWindowController windowController,
            BreakpointOnPropertyHelper helper)
        {
            try
            {
                _windowController = windowController;
                _helper = helper;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.AddBreakpoint_OnSetProperty;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // The helper is not consulted while the editor is open, because && stops at the first
            // false operand.
            return !_windowController.IsEditorOpen && _helper.IsValidForASetterBreakpoint(context.Value);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            // The as cast yields null for other IDataValue kinds, which are rejected with an
            // exception instead of being passed on.
            var debugValue = context.Value as DebugValue;
            if (debugValue == null)
                throw new InvalidOperationException("The specified context does not contain a DebugValue!");

            string predicate = CreatePredicateForValue(context);

            _windowController.AddSetterBreakpoint(debugValue, true, predicate);
        }

        /// <summary>
        /// The condition refers to value, the implicit parameter of a C# property setter, so it is
        /// tested against each newly assigned value.
        /// </summary>
        public static string CreatePredicateForValue(ExpressionTextAndValue context)
        {
            if (!DataValueToCodeLiteralConverter.TryConvertToText(context.Value, out string value))
            {
                string valueString = context.Value.GetToString();
                return $"value.ToString() == {valueString}";
            }

            // With a literal, a current value of 5 gives "value != 5", true for any other assigned
            // value; without one the fallback above gives "value.ToString() == " followed by the
            // current ToString() text, true when the new text matches.
            return $"value != {value}";
        }
    }
}

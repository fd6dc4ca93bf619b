/*
 * Lets the user append the expression under the caret to the tracepoint message currently open for
 * editing. The menu item builder supplies the icon, header, priority and a span highlight, and it
 * hands enabling and execution to the paired command. The command asks the tracepoint editor
 * controller whether text can be added and asks the lexical scope analyzer whether the expression
 * text is in scope. If both agree, it gives the controller a formatted fragment.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToCurrentlyEditedTracepointQuickActionMenuItemBuilder : OzCommandMenuItemBuilder<CaretContextData>
    {
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;

        [ImportingConstructor]
        public AddToCurrentlyEditedTracepointQuickActionMenuItemBuilder(AddToCurrentlyEditedTracepointQuickActionCommand command, SingleSpanHighlightCodeBehaviorFactory behaviorFactory) : base(command)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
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

        protected override RichText GetHeader(CaretContextData context)
        {
            // The expression text fills the {0} placeholder, so the label names the exact
            // expression that will be appended.
            return MakeHeader("_Add {0} to Tracepoint", false, context.ExpressionText);
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.DebuggerSharedCommonTasks;
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToCurrentlyEditedTracepointQuickActionCommand : OzCommand<CaretContextData>
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly TracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;

        [ImportingConstructor]
        public AddToCurrentlyEditedTracepointQuickActionCommand(TracepointEditorWindowController controller, TracepointLexicalScopeAnalyzer lexicalScopeAnalyzer)
        {
            try
            {
                _controller = controller;
                _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Every use of this command is reported under the add-watch-to-tracepoint telemetry
        /// action.
        /// </summary>
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.AddWatchToTracePoint;
        }

        /// <summary>
        /// The cheaper checks run first, and the scope analysis runs only when the controller
        /// accepts additions and the caret expression can be evaluated.
        /// </summary>
        protected override bool CanExecuteImpl(CaretContextData context)
        {
            if (!_controller.CanAddToCurrentlyEditedTracepoint() || !context.CanEvaluateExpressionUnderCaret())
            {
                return false;
            }

            return _lexicalScopeAnalyzer.IsExpressionInScope(context.ExpressionText);
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            // The tripled braces in the interpolated string emit literal braces around the
            // expression, so the caret text count produces the fragment "count: {count}", a label
            // followed by the braced expression.
            _controller.AddTextToCurrentlyEditedTracepoint($"{context.ExpressionText}: {{{context.ExpressionText}}}");
        }
    }
}

/*
 * Offers a nested quick-action entry for adding a conditional breakpoint on the expression under
 * the caret, with one child item per suggested condition. The entry is visible only for an
 * evaluable, non-literal expression in the debugged context that also passes the base class check,
 * and its behavior highlights the expression's span. Children come from mapping each suggested
 * condition through the injected AddConditionalBreakpointCommandMenuItemBuilder. The list of
 * conditions depends only on the Roslyn type of the symbol under the caret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Commands.Breakpoint;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Roslyn;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using JetBrains.Annotations;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance serves every caret context in its container,
    /// and all per-request data arrives through the context argument rather than through fields.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddConditionalBreakpointQuickActionMenuItemBuilder : NestedMenuItemBuilder<CaretContextData>
    {
        private readonly AddConditionalBreakpointCommandMenuItemBuilder _addConditionalBreakpoint;
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;
        private DebugController _debugController;

        [ImportingConstructor]
        public AddConditionalBreakpointQuickActionMenuItemBuilder(AddConditionalBreakpointCommandMenuItemBuilder addConditionalBreakpoint, SingleSpanHighlightCodeBehaviorFactory behaviorFactory, DebugController debugController)
        {
            try
            {
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _behaviorFactory = behaviorFactory;
                _debugController = debugController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActionsAddBreakpointCondition";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MakeHeader("Add conditional _Breakpoint");
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        /// <summary>
        /// Each test short-circuits, so the base class check runs only after every caret-specific
        /// condition passes; a literal such as 42 under the caret hides the entry even though it
        /// can be evaluated.
        /// </summary>
        protected override bool IsVisible(CaretContextData context)
        {
            return context.CanEvaluateExpressionUnderCaret() && context.CaretInDebuggedContext && !(context.ExpressionUnderCaret is LiteralExpressionSyntax) && context.IsCaretAndNextStatementAVariableDeclaration() && base.IsVisible(context);
        }

        /// <summary>
        /// Select is lazy, so child view models are built only when the sequence is enumerated, and
        /// an empty predicate list gives a nested entry with no children. For a bool symbol this
        /// yields two children whose Condition values are " == true" and " == false".
        /// </summary>
        protected override IEnumerable<MenuItemViewModel> GetChildren(CaretContextData context)
        {
            return GetPredicates(context).Select(p => _addConditionalBreakpoint.Build(new AddConditionalBreakpointContextData(context.SolvaVexContext) { Symbol = context.SymbolUnderCaret, ExpressionText = context.ExpressionText, Condition = p }));
        }

        [NotNull]
        private IEnumerable<string> GetPredicates(CaretContextData context)
        {
            // The suggested conditions are inferred from the type of the symbol under the caret
            if (context.ExpressionUnderCaret == null || context.SymbolUnderCaret == null || context.SymbolTypeUnderCaret == null)
            {
                return Enumerable.Empty<string>();
            }

            // Tests run in a fixed order and the first match wins, so a type that satisfies
            // several of them gets only the earlier suggestions; a generic enumerable class, for
            // example, is offered ".Any()" and ".Count() == 0" but never the null checks further
            // down.
            if (context.SymbolTypeUnderCaret.IsLazyType())
            {
                return new [] {".IsValueCreated"};
            }

            if (context.SymbolTypeUnderCaret.IsGenericIEnumerable())
            {
                return new[] {".Any()", ".Count() == 0"};
            }

            if (context.SymbolTypeUnderCaret.IsNullableType())
            {
                return new[] { ".HasValue" };
            }

            if (context.SymbolTypeUnderCaret.SpecialType == SpecialType.System_Boolean)
            {
                return new[] { " == true", " == false" };
            }

            if (context.SymbolTypeUnderCaret.IsNumeric())
            {
                return new[] { " == 0", " > 0", " < 0" };
            }

            if (context.SymbolTypeUnderCaret.IsReferenceType)
            {
                return new[] { " == null", " != null" };
            }

            // Value types that none of the tests above match fall through to here and get no
            // suggestions.
            return Enumerable.Empty<string>();
        }

        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.DebuggerShared;
        }
    }
}

/*
 * Offers a nested "Compare with" quick action for the expression under the caret, and its children
 * come from the comparison menu factory. Visibility depends on shared state in two collaborators:
 * the comparison orchestrator must have no left side selected yet, and the tracepoint editor must
 * be closed, in addition to the usual caret checks. When children are requested, the caret context
 * is turned into a comparison context whose value is evaluated on demand rather than at menu build
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.Infrastructure.DataValues;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Visualizer.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompareQuickActionMenuItemBuilder : NestedMenuItemBuilder<CaretContextData>
    {
        private readonly ComparisonMenuFactory _comparisonMenuFactory;
        private readonly TracepointEditorWindowController _tpWindowController;
        private readonly SingleSpanHighlightCodeBehaviorFactory _behaviorFactory;
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public CompareQuickActionMenuItemBuilder(ComparisonMenuFactory comparisonMenuFactory, TracepointEditorWindowController tpWindowController, SingleSpanHighlightCodeBehaviorFactory behaviorFactory, ComparisonOrchestrator comparisonOrchestrator)
        {
            try
            {
                _behaviorFactory = behaviorFactory;
                _comparisonOrchestrator = comparisonOrchestrator;
                _comparisonMenuFactory = comparisonMenuFactory;
                _tpWindowController = tpWindowController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        protected override string GetIcon(CaretContextData context)
        {
            return "QuickActions_CompareWithLeftSide";
        }

        protected override RichText GetHeader(CaretContextData context)
        {
            return MakeHeader("_Compare with");
        }

        protected override ISolvaVexBehaviour GetBehavior(CaretContextData context)
        {
            return _behaviorFactory.Create(context.ExpressionUnderCaret);
        }

        /// <summary>
        /// Once a left side is set on the orchestrator, this entry disappears. The base check runs
        /// last and only when every other condition holds.
        /// </summary>
        protected override bool IsVisible(CaretContextData context)
        {
            return (context.CanEvaluateExpressionUnderCaret() &&
                    _comparisonOrchestrator.LeftSide == null &&
                    context.CaretInDebuggedContext &&
                    !(context.ExpressionUnderCaret is LiteralExpressionSyntax) &&
                    context.IsCaretAndNextStatementAVariableDeclaration() && !_tpWindowController.IsEditorOpen) && base.IsVisible(context);
        }

        protected override IEnumerable<MenuItemViewModel> GetChildren(CaretContextData context)
        {
            return _comparisonMenuFactory.GetMenuItems(GetCompareContextData(context));
        }

        /// <summary>
        /// Returns null when the expression cannot be evaluated; because IsVisible also requires
        /// the expression to be evaluable, the normal path through a visible entry gets a populated
        /// context.
        /// </summary>
        private CompareContextData GetCompareContextData(CaretContextData context)
        {
            if (!context.CanEvaluateExpressionUnderCaret()) return null;

            // GetValue wraps a fresh evaluator call in a lambda, so the expression is evaluated
            // each time a consumer invokes it, against whatever debugger state exists at that
            // moment. The expression's own text is also listed as the single entry in Exceptions.
            return new CompareContextData(context.SolvaVexContext)
            {
                ExpressionText = context.ExpressionText,
                Exceptions = new[] {context.ExpressionText},
                GetValue = () => new VsSDKExpressionEvaluator().EvaluateExpression(context.ExpressionText),
                SymbolType = context.SymbolTypeUnderCaret
            };
        }


        protected override MenuItemPriority GetPriority(CaretContextData context)
        {
            return MenuItemPriority.DebuggerSharedNavigation;
        }
    }
}

/*
 * Supplies the "Compare This" menu item for an expression and its watched value. Choosing the item
 * runs the SelectForComparisonCommand given to the base builder, which also decides whether the
 * item is enabled. The icon and header are fixed, and the string header converts implicitly to
 * RichText.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Tracepoints;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompareMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// Only the comparison command reaches the base class, and the builder keeps no state of
        /// its own.
        /// </summary>
        [ImportingConstructor]
        public CompareMenuItemBuilder(SelectForComparisonCommand selectForComparisonCommand, ComparisonOrchestrator comparisonOrchestrator) : base(selectForComparisonCommand)
        {
        }

        protected override string GetIcon(ExpressionTextAndValue context)
        {
            return "QuickActions_CompareWithLeftSide";
        }

        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            return "Compare This";
        }
    }
}

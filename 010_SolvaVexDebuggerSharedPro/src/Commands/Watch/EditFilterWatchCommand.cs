/*
 * Opens the debugger's QuickWatch on a selected collection with conditional search already
 * switched on, so the user can filter its items. SingleWatchTreeNodeCommand passes in the one
 * selected node. CanExecuteImpl checks the node's value and its children, and ExecuteImpl builds
 * the expression to evaluate.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Shell;
using SolvaVex.DebuggerSharedPro.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class EditFilterWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            var dataValue = node.GetContextData().GetSingleValueOrNull();
            // The value must be a non-null instance, not a type entry, and its declared type must
            // yield item types as an IEnumerable. String is excluded even though it enumerates its
            // chars.
            if (!dataValue.IsNull
                && !dataValue.RepresentsType
                && dataValue.GetDeclaredType().Is(typeof(string)) == false
                && dataValue.GetDeclaredType().GetTypesOfItemsInIEnumerable() != null)
            {
                // At least one child node must be shown as a collection member.
                return node.Children.Any(n => n.RepresentsCollectionMember);
            }
            return false;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            var exprToEvaluate = node.GetValuesShownInNode().Single().InternalName;
            // A node classified as the special Enumerable node has its expression wrapped so
            // QuickWatch gets a materialized list. For example, x becomes
            // System.Linq.Enumerable.ToList(x).
            if (DebugNodeClassifier.GetSpecialMemberType(node.NodeDisplayText) == SpecialNodeType.Enumerable)
            {
                exprToEvaluate = $"System.Linq.Enumerable.ToList({exprToEvaluate})";
            }
            QuickWatchInterceptor.ShowQuickWatch(exprToEvaluate, autoEnterConditionalSearch: true);
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.FilterIEnumerable;
        }
    }
}

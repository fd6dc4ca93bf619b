/*
 * Adds a custom-expression child beneath a single watch-tree node. CanExecuteImpl applies a chain
 * of early rejections before it looks at the node's value: diffed roots, search mode, special node
 * kinds, and values that are null, represent a type, or are primitive-like. ExecuteImpl builds a
 * CustomExpressionObjectPath from the value's declared type. It wraps that path in a new
 * ExpressionTreeNode, inserts the node just after the parent's leading starred children, and
 * expands the parent so the new node is visible.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class AddCustomExpressionWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            if (node.Tree.Context == SolvaVexContext.DiffCompare && node is RootTreeNode)
            {
                return false; // A root node is being diffed with nothing for the target a.k.a "Add watch"
            }

            if (node.Tree.IsInSearchMode)
            {
                return false;
            }

            // Only ordinary members and collection elements qualify. Any other classification of
            // the node's display text disables the command.
            if (!DebugNodeClassifier.GetSpecialMemberType(node.NodeDisplayText).In(
                SpecialNodeType.None,
                SpecialNodeType.CollectionElement))
            {
                return false;
            }

            // A missing single context value disables the command. When a value is present, the
            // type checks below decide.
            var contextValue = node.GetContextData().GetSingleValueOrNull();
            return contextValue != null && CanCreateCustomExpressionOn(contextValue);
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // The path is keyed by the declared type's fully qualified metadata name, so the
            // expression is tied to that type and not to this particular node. This relies on
            // CanExecuteImpl having already confirmed that the value and its declared type are
            // non-null.
            var customExpressionObjectPath = new CustomExpressionObjectPath(
                node.GetContextData().GetSingleValueOrNull().GetDeclaredType().GetFullyQualifiedMetadataName(),
                "[obj]");

            var newNode = new ExpressionTreeNode(node.Tree, node, customExpressionObjectPath);
            // Counts only the unbroken run of starred children at the front. For example, with
            // children starred, starred, plain, starred, the count is 2, so the new node lands
            // third: after the starred run and before the rest.
            var insertionPoint = node.Children.TakeWhile(n => n.IsStarred).Count();
            node.Children.Insert(insertionPoint, newNode);
            node.Expand();
        }

        private static bool CanCreateCustomExpressionOn(IDataValue v)
        {
            var declaredType = v.GetDeclaredType();
            // The value must be non-null and must not represent a type. Its declared type must be
            // known and must not be a string, primitive or enum, because those have no members to
            // build an expression over.
            return !v.IsNull && !v.RepresentsType && declaredType != null && !declaredType.IsStringOrPrimitiveOrEnum();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context) => TelemetryAction.CustomExpressionCreation;
    }
}

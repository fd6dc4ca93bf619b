/*
 * Deletes the custom expression behind a single selected watch node and then reloads the tree. The
 * command works from the whole selection context rather than from a single node. It applies only
 * when exactly one node is selected, the tree is not in search mode, and the node is an
 * ExpressionTreeNode whose path is a CustomExpressionObjectPath.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteCustomExpressionWatchCommand : WatchCommand
    {
        public override TelemetryAction GetTelemetryAction(WatchContextData context) => TelemetryAction.CustomExpressionDelete;

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            var nodes = context.SelectedNodes;
            // The count check is what makes Single below, and the one in ExecuteImpl, safe from
            // throwing on multiple selections.
            if (nodes.Count() != 1) return false;
            var node = nodes.Single();

            if (node.Tree.IsInSearchMode) return false;

            // Ordinary expression nodes fail this check, so only nodes created through the
            // add-custom-expression command can be deleted here.
            return node is ExpressionTreeNode e && e.PathToObject is CustomExpressionObjectPath;
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            var node = context.SelectedNodes.Single();
            ((CustomExpressionObjectPath)((ExpressionTreeNode)node).PathToObject).Delete();
            // The tree is rebuilt after the path is deleted, so the removed node does not linger
            // in the view.
            node.Tree.ReloadTree();
        }
    }
}

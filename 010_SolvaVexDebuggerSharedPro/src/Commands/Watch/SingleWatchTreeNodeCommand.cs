/*
 * Narrows a watch command to a single selected tree node. The sealed context overloads get that
 * node with GetSingleNodeOrNull and hand it to the node overloads that subclasses implement.
 */
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Visualizer.DataGridProxy;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    public abstract class SingleWatchTreeNodeCommand : WatchCommand
    {
        protected abstract bool CanExecuteImpl(WatchTreeNode node);

        protected abstract void ExecuteImpl(WatchTreeNode node);

        protected sealed override bool CanExecuteImpl(WatchContextData context)
        {
            var node = context.GetSingleNodeOrNull();
            // A null node disables the command before the node overload is reached.
            return node != null && CanExecuteImpl(node);
        }

        protected sealed override void ExecuteImpl(WatchContextData context)
        {
            // The node is not tested for null here, so this relies on CanExecuteImpl having passed
            // first.
            ExecuteImpl(context.GetSingleNodeOrNull());
        }
    }
}

/*
 * Holds the enablement rules shared by commands that insert text from one watch node into a
 * breakpoint editor reached through _controller. Subclasses supply CanAdd for the editor-specific
 * check and ExecuteImpl to produce and send the text.
 */
#region Using Directives

using System.Linq;
using DebuggerShared;
using DebuggerShared.Helpers;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.Factory;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    public abstract class AddToCurrentlyEditedBreakpointCommandBase<TController> : SingleWatchTreeNodeCommand
    {
        protected readonly TController _controller;

        protected abstract bool CanAdd(WatchTreeNode node);
        protected abstract override void ExecuteImpl(WatchTreeNode node);

        protected AddToCurrentlyEditedBreakpointCommandBase(TController controller)
        {
            _controller = controller;
        }

        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            // The node's column values are loaded before the flag and the shown values are read
            // below.
            node.LoadValueForEachColumn();
            if (!node._showingRegularDebugValue)
            {
                return false;
            }

            // Single requires exactly one shown value, and the cast requires it to be a
            // DebugValue. The checks short-circuit from left to right, so the subclass's CanAdd,
            // and through it the controller, is consulted only after the method-return and
            // diff-compare checks pass.
            return !((DebugValue)node.GetValuesShownInNode().Single()).IsMethodReturnValue() && 
                   node.Tree.Context != SolvaVexContext.DiffCompare && 
                   CanAdd(node);
        }
    }
}

/*
 * Holds the shared logic of the copy commands: enablement, one line per selected node, and the
 * clipboard write. Subclasses only turn a node into a string.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Helpers;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public abstract class CopyWatchCommandBase : WatchCommand
    {
        protected abstract string BuildString(WatchTreeNode node);

        /// <summary>
        /// The command is enabled if any selected node has a DebugValue in any column. Other
        /// selected nodes still reach BuildString, so subclasses must handle non-DebugValue
        /// columns.
        /// </summary>
        protected override bool CanExecuteImpl(WatchContextData context) =>
            context.SelectedNodes.Any(n => n.Values.Select(v=>v.ObjectValue).Any(v => v is DebugValue));

        /// <summary>
        /// Execution reads Tree.SelectedTreeNodes, not context.SelectedNodes. The text replaces the
        /// whole clipboard content.
        /// </summary>
        protected override void ExecuteImpl(WatchContextData context) => System.Windows.Clipboard.
            SetText(String.Join(Environment.NewLine, context.Tree.SelectedTreeNodes.Select(BuildString)));
    }
}

/*
 * Removes the active collection filter from a single watch-tree node. The command is offered only
 * where there is a filter to clear.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ClearFilterWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            // Special nodes are excluded even when a filter flag is set on them, and a node with
            // no filter turned on never enables the command.
            return !node.IsSpecialNode && node.IsCollectionFilterOn;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            node.ClearFilter();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context) => TelemetryAction.ConditionalSearchClear;
    }
}

/*
 * Removes the object ID attached to the value in a watch node's first column, then re-evaluates
 * the tree. The command is enabled only when that value supports object IDs and currently has one.
 */
#region Using Directives

using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared.Helpers;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteObjectIdWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            // Values that do not implement ISupportsObjectId become null here and disable the
            // command.
            var supportsObjectId = node.Values[0].ObjectValue as ISupportsObjectId;
            return supportsObjectId != null && supportsObjectId.HasObjectId();
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            (node.Values[0].ObjectValue as ISupportsObjectId).DeleteObjectId();
            // The variables are re-evaluated after the deletion, so any displayed reference to the
            // removed ID is refreshed.
            node.Tree.ReevaluateVariablesAndReload(true);
        }
        public override TelemetryAction GetTelemetryAction(SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory.WatchContextData context) => TelemetryAction.DeleteObjectId;
    }
}

/*
 * Copies the value text of each selected watch node, using the node's own GetValueString.
 * Enablement and the clipboard write are inherited from CopyWatchCommandBase.
 */
#region Using Directives

using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyValuesWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            return node.GetValueString();
        }

        public override TelemetryAction GetTelemetryAction(SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory.WatchContextData context) => TelemetryAction.CopyValue;
    }
}

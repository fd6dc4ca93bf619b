/*
 * Copies the expression behind each selected watch node, taken as the internal name of its first
 * column's DebugValue. Clipboard handling and joining of lines come from CopyWatchCommandBase.
 */
#region Using Directives

using System.ComponentModel.Composition;
using DebuggerShared;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyExpressionWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            // When the first column is not a DebugValue, this returns null. The base class then
            // contributes an empty line for that node.
            return (node.Values[0].ObjectValue as DebugValue)?.InternalName;
        }

        public override TelemetryAction GetTelemetryAction(SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory.WatchContextData context) => TelemetryAction.CopyExpression;
    }
}

/*
 * Copies each selected watch node as a tab-separated row, suitable for pasting into a spreadsheet.
 * In compare mode, the row holds the expression followed by every column's pretty-printed value.
 * Otherwise, it holds the expression, the first value and the type column text.
 */
#region Using Directives

using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Services.Telemetries;

#endregion

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyWatchCommand : CopyWatchCommandBase
    {
        protected override string BuildString(WatchTreeNode node)
        {
            if (node.Tree.IsCompareMode)
            {
                // The expression is prepended to one pretty-printed entry per column. Two compared
                // columns holding 3 and 4 for "x" therefore give "x\t3\t4".
                return String.Join("\t", new[] {(node.Values[0].ObjectValue as DebugValue)?.InternalName}.Concat(node.Values.Select(v => v.ObjectValue.PrettyPrint(true))));
            }
            // For example, "x" holding 5 of type int gives "x\t5\tint". A null expression becomes
            // an empty first field, so the row starts with a tab.
            return String.Join("\t", (node.Values[0].ObjectValue as DebugValue)?.InternalName, node.Values[0].ObjectValue.PrettyPrint(true), node.TypeColumnText);
        }
        public override TelemetryAction GetTelemetryAction(SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory.WatchContextData context) => TelemetryAction.CopyWatchItem;
    }
}

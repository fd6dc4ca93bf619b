/*
 * Opens a diff viewer for a watch node that is in compare mode and shows two differing values.
 * CanExecuteImpl enables it only when exactly one selected node is in compare mode, its columns
 * differ, and it shows two values. ExecuteImpl finds that node again and passes both values, each
 * named by its internal name, to CompareReporter.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using SolvaVex.DebuggerSharedPro.Commands.Watch;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared;
using DebuggerShared.Transformation.DataToString.Configuration;
using DebuggerShared.Visualizer.DiffViewer;
using SolvaVex.DebuggerSharedPro.Services.CompareWindowService;
using SolvaVex.DebuggerSharedPro.Visualizer;
using SolvaVex.DebuggerSharedPro.Visualizer.Compare;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OpenCompareWindowCommand : WatchCommand
    {
        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.CompareValues;
        }

        protected override bool CanExecuteImpl(WatchContextData context)
        {
            if (context == null)
            {
                return false;
            }
            // Selected nodes outside compare mode are ignored. A mixed selection therefore still
            // enables the command when exactly one node is in compare mode, while zero or two such
            // nodes disable it.
            var selectionAsList = context.SelectedNodes.Where(node => node.IsInCompareMode).ToList();
            if (selectionAsList.Count() != 1)
            {
                return false;
            }
            var selection = selectionAsList.Single();
            // Both conditions must hold: the columns show different text, and the node shows
            // exactly two values, because the diff needs one left side and one right side.
            return selection.HasDifferentTextInColumns && selection.GetValuesShownInNode().Count() == 2;
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            if (context == null)
            {
                return;
            }
            var node = context.SelectedNodes.First(n => n.IsInCompareMode);
            var values = node.Values;
            var valuesShownInNode = node.GetValuesShownInNode().ToList();
            // The two-value assumption is checked again at run time. Any other count raises
            // ApplicationException with the count in its message, e.g. "Cannot compare between 3
            // different values."
            if (valuesShownInNode.Count != 2)
            {
                throw new ApplicationException($"Cannot compare between {valuesShownInNode.Count} different values.");
            }
            // Each side is identified to the diff viewer by its value's internal name.
            var left = valuesShownInNode[0].InternalName;
            var right = valuesShownInNode[1].InternalName;
            CompareReporter.ShowDiffViewer(valuesShownInNode[0], valuesShownInNode[1], left, right);
        }
    }
}

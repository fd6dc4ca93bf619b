/*
 * Pins or unpins a single watch value through PinnedVisualizationController. The command takes the
 * selected node's single shown value and the internal name of the tree root's value. It adds or
 * removes that pair depending on the node's current pin state, then refreshes the pin state on the
 * node. The constructor also receives breakpoint and exception-trail commands from MEF and stores
 * them in fields.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PinOrUnpinWatchCommand : WatchCommand
    {
        /// <summary>
        /// Receives AddValue and RemoveValue calls, each carrying a viewed value and the internal
        /// name of the root expression it belongs to.
        /// </summary>
        private readonly PinnedVisualizationController _controller;
        private readonly AddToTracepointCurrentlyEditedBreakpointCommand _addToTracepointCurrentlyEditedBreakpointCommand;
        private readonly AddToCurrentlyEditedConditionalBreakpointCommand _addToCurrentlyEditedConditionalBreakpointCommand;
        private readonly ShowExceptionTrailContextCommand _showExceptionTrailContextCommand;
        /// <summary>
        /// Stores the MEF-supplied parts. Any exception during assignment is logged without an
        /// error UI, and the fields not yet assigned stay null.
        /// </summary>
        [ImportingConstructor]
        public PinOrUnpinWatchCommand(PinnedVisualizationController controller,
            AddToTracepointCurrentlyEditedBreakpointCommand addToTracepointCurrentlyEditedBreakpointCommand, AddToCurrentlyEditedConditionalBreakpointCommand addToCurrentlyEditedConditionalBreakpointCommand, ShowExceptionTrailContextCommand showExceptionTrailContextCommand)
        {
            try
            {
                _controller = controller;
                _addToTracepointCurrentlyEditedBreakpointCommand = addToTracepointCurrentlyEditedBreakpointCommand;
                _showExceptionTrailContextCommand = showExceptionTrailContextCommand;
                _addToCurrentlyEditedConditionalBreakpointCommand = addToCurrentlyEditedConditionalBreakpointCommand;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override SafeDebuggerShared.Services.Telemetries.TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return SafeDebuggerShared.Services.Telemetries.TelemetryAction.Pin;
        }

        // (missing from the source) What ExecuteImpl takes: one node that shows one value, under a root that shows one debugger value.
        protected override bool CanExecuteImpl(WatchContextData context)
        {
            // The selection is read into a list once, so the count and the indexing below see the
            // same nodes.
            var nodes = context.SelectedNodes.ToList();
            // The root must show a single DebugValue because ExecuteImpl casts the root's value to
            // that type and uses its internal name. Selecting two nodes, or a root showing any
            // other kind of value, disables the command.
            return nodes.Count == 1 && nodes[0].GetValuesShownInNode().Count() == 1
                   && nodes[0].Tree.Root.GetValuesShownInNode().Count() == 1 && nodes[0].Tree.Root.GetValuesShownInNode().Single() is DebugValue;
        }

        protected override void ExecuteImpl(WatchContextData context)
        {
            var node = context.SelectedNodes.Single();
            var viewedValue = node.GetValuesShownInNode().Single();
            // The cast succeeds because CanExecuteImpl required the root's single value to be a
            // DebugValue.
            var rootValue = (DebugValue) node.Tree.Root.GetValuesShownInNode().Single();
            // The current pin state chooses the direction, so repeated runs on the same value
            // alternate between removing and adding.
            if (node.IsPinned)
            {
                _controller.RemoveValue(viewedValue, rootValue.InternalName);
            }
            else
            {
                _controller.AddValue(viewedValue, rootValue.InternalName);
            }
            // Refreshes the node's IsPinned after the controller has changed, so the next run
            // picks the opposite action.
            node.RefreshIsPinned();
        }
    }
}

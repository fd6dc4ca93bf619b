/*
 * Drives the consumed/produced view of the fluent tool window for one selected pipeline part.
 * ShowResults loads the part's execution values from FlowExecutionService into the source and
 * destination watch controls, and a click in either tree rebuilds the connection lines between
 * them. Both click paths have the same shape: GraphAnalyzer turns the clicked index into a
 * NodeIdentifier, the code finds the flow graph group that holds it, draws every other group as
 * plain connections, then draws the chosen group's first lambda grouping as involved connections
 * with one selected pair. The finished list replaces SourceToDestinationConnections in one
 * assignment, and the chosen indexes go to FluentOrchestrator. Node indexes from flow graph items
 * are used directly as positions in each tree's Root.Children, so both trees must be built before
 * a selection runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    /// <summary>
    ///     Consumed-Produced: We can see the first and last element lambdas across the pipeline, as well as any direct
    ///     references like indexes
    /// </summary>
    internal class ConsumedProducedResultsState : OperationResultsBaseState
    {
        public ConsumedProducedResultsState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(
            expressionResultsViewModel)
        {
        }

        /// <summary>
        /// Picks the layout from how many values the debuggee returned for the selected part. Both
        /// selection counts are reset to null first so counts from an earlier selection don't carry
        /// over.
        /// </summary>
        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;
            // load the "Sevice"
            var dataValues = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);
            // Two values are taken as source and result, each renamed and shown alone in its
            // control.
            if (dataValues.Length == 2)
            {
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                var resultDataValue = dataValues[1].ChangeDisplayName("Result");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new[] { sourceDataValue };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new[] { resultDataValue };
            }
            else if (dataValues.Length == 3)
            {
                var sourceDataValue = dataValues[0].ChangeDisplayName("Source");
                // With three values the middle one is the operator value: it keeps its own display
                // name, gets the specialized data value computed from itself, and is shown beside
                // the source.
                var operatorValue = dataValues[1].ChangeSpecializedDataValue(GetSpecializedDataValue(dataValues[1]));
                var resultDataValue = dataValues[2].ChangeDisplayName("Result");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new[] { sourceDataValue, operatorValue };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new[] { resultDataValue };
            }
            else if (dataValues.Length > 3)
            {
                // More than three values doesn't fit this layout, so it is logged and both
                // controls are emptied.
                Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {dataValues.Length} data values from debuggee. (more than 3 data values)");
                ClearData();
            }
            else
            {
                // Zero or one value can't form a source/result pair, so both controls are emptied
                // without a warning.
                ClearData();
            }
            // Set in every branch, including the ones that cleared the data.
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithResults;
        }

        /// <summary>
        /// A null index means the clicked object maps to no node, and the current selection is left
        /// as it is.
        /// </summary>
        public override void OnSourceNodeSelected(object node)
        {
            var sourceNodeIndex = GetNodeIndex(node);
            if (sourceNodeIndex == null) return;
            SetConsumedSelectionInternal(sourceNodeIndex.Value);
        }

        public override void OnProjectedNodeSelected(object node)
        {
        }

        /// <summary>
        /// Destination clicks drive the produced-side selection; the local keeps the source name
        /// but holds a destination index.
        /// </summary>
        public override void OnDestinationNodeSelected(object node)
        {
            var sourceNodeIndex = GetNodeIndex(node);
            if (sourceNodeIndex == null) return;
            SetProducedSelectionInternal(sourceNodeIndex.Value);
        }

        /// <summary>
        /// Called by ShowResults for any value count it can't lay out; both controls get the same
        /// empty value from the base class.
        /// </summary>
        public override void ClearData()
        {
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// Only the destination tree's expanded nodes are captured; the consumed side returns null
        /// above, so it keeps no navigation info.
        /// </summary>
        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return new NavigationVisualizationInfo()
            {
                ExpandedNodeIdentifiers = ExpressionResultsViewModel.DestinationTreeViewModel.ExpandedNodes
            };
        }

        /// <summary>
        /// Rebuilds the whole connection set on each consumed selection, so lines from the previous
        /// selection never remain.
        /// </summary>
        protected  override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            var consumedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);
            var allChainGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            // Null when no group touches the identifier; Except below then removes nothing, and
            // every group is drawn as unselected.
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allChainGroups, consumedNodeIdentifier);
            var sourceToDestinationConnections = new List<WatchTreeNodesConnection>();

            // show all nodes and connections
            AddConnectionsForNotSelectedGroups(allChainGroups.Except(new[] { groupWithSelectedItem }), sourceToDestinationConnections);
            // show all nodes by selection
            VisualizeSelectedGroupByConsumedIdentifier(groupWithSelectedItem, consumedNodeIdentifier, sourceToDestinationConnections);

            // A new collection is assigned instead of changing the old one, so the whole set is
            // swapped in one step.
            ExpressionResultsViewModel.SourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToDestinationConnections);
        }

        /// <summary>
        /// Returns the first group with an item that uses the identifier as its source or its
        /// target, compared with ==. When several groups contain it, enumeration order decides.
        /// </summary>
        private FlowGraphGroup GetFlowGraphGroupWithSelectedNodeIdentifier(IEnumerable<FlowGraphGroup> groups, NodeIdentifier nodeIdentifier)
        {
            foreach (var flowGraphItemsGroup in groups)
            {
                if (flowGraphItemsGroup.Any(i => i.SourceNodeIdentifier == nodeIdentifier || i.TargetNodeIdentifier == nodeIdentifier))
                {
                    return flowGraphItemsGroup;
                }
            }
            return null;
        }

        private void VisualizeSelectedGroupByConsumedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier consumedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            // No group contains the clicked node, so only that node is highlighted and selected in
            // the source tree, and the destination tree gets no highlights and no selection. The
            // nullable index is null only when the identifier itself is null, so the count is 1
            // for any resolved node and 0 otherwise.
            if (groupWithSelectedItem == null)
            {
                // this happen now on selected nodes on source
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = (consumedNodeIdentifier?.IndexInOperatorLambda == null)
                    ? 0
                    : 1;
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = 0;
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier == null ? new int[0] : new[] { consumedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel);

                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier?.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);

                // The orchestrator gets null for the produced index because no pair exists.
                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, null);
                return;
            }

            // Splits the group by the lambda of each item's source and sorts by that key; only
            // element [0], the lowest key, is read afterwards.
            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            // A group found through GetFlowGraphGroupWithSelectedNodeIdentifier holds at least one
            // item, so this guard only keeps an empty list from being indexed.
            if (selectedFlowGraphItemsGroups.Count < 1) return;

            // Chooses the lowest destination index linked from the clicked source within the first
            // grouping. For example, items 0→3 and 0→1 give destination 1.
            var selectedDestinationNodeIdentifier = GetFirstConnectedProducedNodeIdentifierByConsumedIdentifier(consumedNodeIdentifier, selectedFlowGraphItemsGroups);
            // connections draw
            AddConnectionFromConsumedToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, consumedNodeIdentifier, selectedDestinationNodeIdentifier, sourceToDestinationConnections);
            // Reports both ends of the chosen pair to the orchestrator.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, selectedDestinationNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Mirrors VisualizeSelectedGroupByConsumedIdentifier with the trees swapped. In the
        /// no-group case the orchestrator gets null for the consumed index.
        /// </summary>
        private void VisualizeSelectedGroupByProducedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier producedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            if (groupWithSelectedItem == null)
            {
                // this happen now on selected nodes on destination
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = (producedNodeIdentifier?.IndexInOperatorLambda == null)
                    ? 0
                    : 1;
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = 0;

                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier == null ? new int[0] : new[] { producedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);

                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier?.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);

                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(null, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
                return;
            }

            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);

            if (selectedFlowGraphItemsGroups.Count < 1) return;

            // Chooses the lowest source index that feeds the clicked destination. For example,
            // items 4→2 and 1→2 give source 1.
            var selectedSourceNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProduceddentifier(producedNodeIdentifier, selectedFlowGraphItemsGroups);
            // connections draw
            AddConnectionFromConsumedToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, selectedSourceNodeIdentifier, producedNodeIdentifier, sourceToDestinationConnections);
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(selectedSourceNodeIdentifier?.IndexInOperatorLambda, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// LambdaIdentifier must be orderable for OrderBy. Callers index the returned list at [0].
        /// </summary>
        private static List<IGrouping<LambdaIdentifier, FlowGraphItem>> GetFlowGraphGoupItemsGroupByLambdaIdentifier(FlowGraphGroup groupWithSelectedItem)
        {
            return groupWithSelectedItem
                .GroupBy(i => i.SourceNodeIdentifier.ToLambdaIdentifier()).OrderBy(g => g.Key).ToList();
        }

        /// <summary>
        /// Each item in the given groups becomes a connection with both flags false, while the
        /// selected group's connections pass true as the last flag. Every item index must fall
        /// inside the matching tree's Root.Children.
        /// </summary>
        private void AddConnectionsForNotSelectedGroups(IEnumerable<FlowGraphGroup> groups, IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            foreach (var flowGraphItemsGroup in groups)
            {
                foreach (var flowGraphItem in flowGraphItemsGroup)
                {
                    sourceToDestinationConnections.Add(new WatchTreeNodesConnection(
                        ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda],
                        flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda,
                        ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda],
                        flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda,
                        false, false));
                }
            }
        }

        /// <summary>
        /// Follows the same steps as SetConsumedSelectionInternal, but starts from a destination
        /// index.
        /// </summary>
        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            var producedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);
            var allChainGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allChainGroups, producedNodeIdentifier);
            var sourceToDestinationConnections = new List<WatchTreeNodesConnection>();

            // show all nodes and connections
            AddConnectionsForNotSelectedGroups(allChainGroups.Except(new[] { groupWithSelectedItem }), sourceToDestinationConnections);
            // show all nodes by selection
            VisualizeSelectedGroupByProducedIdentifier(groupWithSelectedItem, producedNodeIdentifier, sourceToDestinationConnections);

            ExpressionResultsViewModel.SourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToDestinationConnections);
        }

        /// <summary>
        /// Precondition: the first grouping must contain an item whose source equals the
        /// identifier; otherwise First throws InvalidOperationException.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProducedNodeIdentifierByConsumedIdentifier(NodeIdentifier consumedNodeIdentifier,
            List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            return selectedFlowGraphItemsGroups[0].Where(i => i.SourceNodeIdentifier == consumedNodeIdentifier).OrderBy(i => i.TargetNodeIdentifier.IndexInOperatorLambda).First()
                .TargetNodeIdentifier;
        }

        /// <summary>
        /// Precondition: the first grouping must contain an item whose target equals the
        /// identifier; otherwise First throws InvalidOperationException.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedConsumedNodeIdentifierByProduceddentifier(NodeIdentifier producedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            return selectedFlowGraphItemsGroups[0].Where(i => i.TargetNodeIdentifier == producedNodeIdentifier)
                .OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First()
                .SourceNodeIdentifier;
        }

        /// <summary>
        /// Draws one involved connection for each item of the first grouping and marks as selected
        /// only the item that matches both identifiers. The counts come from the distinct indexes
        /// on each side. For example, items 0→0, 0→1 and 2→1 with selection 0→0 give source indexes
        /// {0,2} and destination indexes {0,1}, so both counts are 2 and node 0 is selected in each
        /// tree.
        /// </summary>
        private void AddConnectionFromConsumedToDestinationTreeForSelectedGraph(List<IGrouping<LambdaIdentifier, FlowGraphItem>> flowGraphGoupItemsGroupByLambdaIdentifier,
            NodeIdentifier consumedNodeIdentifier, NodeIdentifier selectedDestinationNodeIdentifier,
            IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            // Both stay null if no item matches both ends, and SelectNode then receives null for
            // both trees.
            int? highlightedConsumed = null;
            int? highlightedProduced = null;

            var consumedInvolved = new List<int>();
            var producedInvolved = new List<int>();
            foreach (var flowGraphItem in flowGraphGoupItemsGroupByLambdaIdentifier[0])
            {
                var selected = flowGraphItem.SourceNodeIdentifier == consumedNodeIdentifier && flowGraphItem.TargetNodeIdentifier == selectedDestinationNodeIdentifier;

                consumedInvolved.Add(flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda);
                producedInvolved.Add(flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda);

                if (selected)
                {
                    highlightedConsumed = flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda;
                    highlightedProduced = flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                var sourceWatchTreeNode = ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda];
                var destinationWatchTreeNode = ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda];
                sourceToDestinationConnections.Add(new WatchTreeNodesConnection(
                    sourceWatchTreeNode,flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda,
                    destinationWatchTreeNode,flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda,
                    selected, true));
            }
            // Distinct keeps the order in which indexes were first seen, so the highlight lists
            // follow item order.
            var consumedInvolvedArray = consumedInvolved.Distinct().ToArray();
            var producedInvolvedArray = producedInvolved.Distinct().ToArray();

            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = consumedInvolvedArray.Length;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = producedInvolvedArray.Length;

            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, consumedInvolvedArray);
            HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, producedInvolvedArray);

            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, highlightedConsumed);
            SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, highlightedProduced);
        }

        /// <summary>
        /// True while either tree view model is still null, because the selection code here reads
        /// both trees' Root.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            return (ExpressionResultsViewModel.SourceTreeViewModel == null || ExpressionResultsViewModel.DestinationTreeViewModel == null);
        }
    }
}

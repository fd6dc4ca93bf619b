/*
 * Shows one operator's results in three panes (source, projection, destination) and draws the
 * connections between their items when the user selects an item in any pane. ShowResults loads the
 * part's execution results into the three watch controls. Each of the three OnXxxNodeSelected
 * handlers turns the clicked node into an identifier from GraphAnalyzer and finds the flow-graph
 * group that contains it. Every other group is drawn as unselected links, and the chosen group's
 * links are added as selected, highlighted and counted. The finished link lists are then published
 * to the view model together. All the selection paths index Root.Children of all three tree view
 * models, so those trees must exist first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using FlowGraphItem = SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer.FlowGraphItem;
using NodeIdentifier = SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer.NodeIdentifier;
using FlowGraphGroup = DebuggerShared.Visualizer.FluentAnalysis.FlowGraphGroup;
using LambdaIdentifier = DebuggerShared.Visualizer.FluentAnalysis.LambdaIdentifier;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    /// <summary>
    /// Selection state in which a projection pane sits between the consumed (source) tree and the
    /// produced (destination) tree. Within a selected group, lambda group 0 holds
    /// source-to-projection links and lambda group 1 holds projection-to-destination links.
    /// </summary>
    class ConsumedProjectionProducedResultState : OperationResultsBaseState
    {
        /// <summary>
        /// Used as the index of the first execution result, of the first lambda group of a selected
        /// flow-graph group, and as the lambda number passed to GetLambdaNodeIdentifier.
        /// </summary>
        private const int LambdaIndex = 0;

        public ConsumedProjectionProducedResultState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            // Clears the per-pane selection counts first, so counts from an earlier selection do
            // not show beside newly loaded results.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            // The code below expects exactly three values: source, intermediate projection and
            // result, in that order.
            var results = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);

            if (results.Length == 3)
            {
                // Only the display names of the first and third values change, to fit the pane
                // captions. The middle value keeps its name but gets its specialized data value
                // from the base class.
                var changedToWatchablesResults = results[LambdaIndex].ChangeDisplayName("Source");
                var changedToAggregateIntermediateResults = results[1].ChangeSpecializedDataValue(GetSpecializedDataValue(results[1]));
                var changedToProduceResults = results[2].ChangeDisplayName("Result");

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new[] { changedToWatchablesResults };
                ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = new[] { changedToAggregateIntermediateResults };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new[] { changedToProduceResults };
            }
            else if (results.Length > 3)
            {
                // Anything above three values is unexpected, so it is logged before the panes are
                // emptied. Fewer than three values empty the panes without a log entry.
                SolvaVex.Infrastructure.Common.Services.Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {results.Length} data values from debuggee. (more than 3 data values)");
                ClearData();
            }
            else
            {
                ClearData();
            }

            // The display type is set on every path, including the cleared ones, so the three-pane
            // layout is always chosen by this state.
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceProjectionAndResults;
        }

        public override void OnSourceNodeSelected(object node)
        {
        

          // GetNodeIndex yields null when the clicked object does not map to an index, and such
          // clicks are ignored.
          var nodeIndex =    GetNodeIndex(node);
            if (nodeIndex == null)
                return;
            SetConsumedSelectionInternal(nodeIndex.Value);
        }
        /// <summary>
        /// Unlike the source and destination handlers, a null index is passed on.
        /// UpdateProjectionNodeSelected then resets the counts before it returns.
        /// </summary>
        public override void OnProjectedNodeSelected(object node)
        {
            var nodeIndex = GetNodeIndex(node);
            UpdateProjectionNodeSelected(nodeIndex);
        }

        protected override void UpdateProjectionNodeSelected(int? projectionIndex)
        {
            // All three counts are reset to null before the null check. A null projection index
            // therefore clears the counts but leaves the existing connection lists and highlights
            // in place.
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            if (projectionIndex == null)
                return;
            // The projection node is found through the lambda (LambdaIndex, the first lambda) of
            // the selected operation, at the clicked index.
            var selectedProjectedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetLambdaNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, LambdaIndex, projectionIndex.Value);
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            // This is the first group in which the identifier appears as the source or target of
            // any item. It is null when the node takes part in no group.
            FlowGraphGroup groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, selectedProjectedNodeIdentifier);

            List<WatchTreeNodesConnection> sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            List<WatchTreeNodesConnection> projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            // Except removes only the selected group. When groupWithSelectedItem is null it
            // removes nothing, so every group is drawn as unselected.
            var notSselectedGroups = allGroups.Except(new[] { groupWithSelectedItem });
            AddConnectionsForNotSelectedGroups(notSselectedGroups, sourceToProjectionConnections, projectionToDestinationConnections);

            // With no containing group, the source and destination highlights and selections are
            // cleared. The projection tree is left untouched and the counts stay null.
            if (groupWithSelectedItem == null)
            {
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, new int[] { });
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);
            }
            else
            {
                VisualizeSelectedGroupByProjectedIdentifier(groupWithSelectedItem, selectedProjectedNodeIdentifier, sourceToProjectionConnections, projectionToDestinationConnections);
            }

            // New ObservableCollection instances replace the old ones, so the view sees a
            // complete, consistent set of links.
            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Starting from a projection node, this picks the lowest-indexed source item linked to it
        /// and draws the source links. If the group also has a second lambda, it picks the
        /// lowest-indexed destination item and draws those links too. Only after both steps are the
        /// chosen indexes reported to the orchestrator.
        /// </summary>
        private void VisualizeSelectedGroupByProjectedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier projectedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            // A group with no lambda groups has nothing to draw.
            if (selectedFlowGraphItemsGroups.Count < 1)
                return;

            // First throws if no item in lambda group 0 targets the projected node.
            NodeIdentifier selectedConsumedNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(projectedNodeIdentifier, selectedFlowGraphItemsGroups);

            AddConnectionFromSourceToProjectionTreeForSelectedGraph(selectedConsumedNodeIdentifier, selectedFlowGraphItemsGroups, projectedNodeIdentifier, sourceToProjectionConnections);

            // With only one lambda group there are no projection-to-destination links. The method
            // returns here without updating the orchestrator.
            if (selectedFlowGraphItemsGroups.Count < 2)
                return;

            NodeIdentifier selectedDestinationNodeIdentifier = GetFirstSelectedDestinationNodeIdentifier(selectedFlowGraphItemsGroups, projectedNodeIdentifier);

            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, projectedNodeIdentifier, selectedDestinationNodeIdentifier, projectionToDestinationConnections);

            // Reports the source index, the projected identifier itself and the destination index.
            // The null-conditionals give null for any identifier that is missing.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                selectedConsumedNodeIdentifier?.IndexInOperatorLambda,
                projectedNodeIdentifier,
                selectedDestinationNodeIdentifier?.IndexInOperatorLambda);
        }

        public override void OnDestinationNodeSelected(object node)
        {
            // A destination click that does not map to an index is ignored.
            var nodeIndex = GetNodeIndex(node);
            if (nodeIndex == null)
                return;
            SetProducedSelectionInternal(nodeIndex.Value);
        }

        /// <summary>
        /// This state supplies no navigation info for the produced side.
        /// </summary>
        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// This state supplies no navigation info for the consumed side either.
        /// </summary>
        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        public override void ClearData()
        {
            // All three panes get the shared empty value from the base class. ShowResults calls
            // this whenever the result count is not exactly three.
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        /// <summary>
        /// The navigationInfo argument is not read here. The consumed node is resolved from the
        /// index alone, and the links are built the same way as in the other two selection paths.
        /// </summary>
        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // The consumed identifier depends only on the operation index and the clicked source
            // index.
            var selectedConsumedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            FlowGraphGroup groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, selectedConsumedNodeIdentifier);

            List<WatchTreeNodesConnection> sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            List<WatchTreeNodesConnection> projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            var notSselectedGroups = allGroups.Except(new[] { groupWithSelectedItem });
            AddConnectionsForNotSelectedGroups(notSselectedGroups, sourceToProjectionConnections, projectionToDestinationConnections);

            // This is called even when no group contains the node. The null-group case is handled
            // inside this method.
            VisualizeSelectedGroupByConsumedIdentifier(groupWithSelectedItem, selectedConsumedNodeIdentifier, sourceToProjectionConnections, projectionToDestinationConnections);

            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Runs a linear scan in the given order and returns the first match. A node that appears
        /// in several groups is always resolved to the earliest one.
        /// </summary>
        private FlowGraphGroup GetFlowGraphGroupWithSelectedNodeIdentifier(IEnumerable<FlowGraphGroup> groups, NodeIdentifier nodeIdentifier)
        {
            foreach (FlowGraphGroup flowGraphGroup in groups)
            {
                // NodeIdentifier is compared with ==, so the match depends on that type's equality
                // operator.
                if (flowGraphGroup.Any(i => i.SourceNodeIdentifier == nodeIdentifier || i.TargetNodeIdentifier == nodeIdentifier))
                {
                    return flowGraphGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Starting from a consumed node, this picks its lowest-indexed projection target and draws
        /// the source links, then the destination links. The chosen indexes are reported at the
        /// end.
        /// </summary>
        private void VisualizeSelectedGroupByConsumedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier consumedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            // A node outside every group is shown alone: only the source item is highlighted and
            // selected, and the other panes are cleared and counted as zero.
            if (groupWithSelectedItem == null)
            {
                // IndexInOperatorLambda is an int, so this comparison is null only when the
                // identifier itself is null. The count is therefore 1 for any resolved node and 0
                // otherwise.
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = consumedNodeIdentifier?.IndexInOperatorLambda == null ? 0 : 1;
                ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = 0;
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = 0;
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier == null ? new int[0] : new[] { consumedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, new int[] { });
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier?.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);

                // Here the consumed identifier is passed in the middle argument, and the
                // destination index is null.
                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                    consumedNodeIdentifier?.IndexInOperatorLambda,
                    consumedNodeIdentifier,
                    null);
                return;
            }
            // The group's items are split by the lambda of their source node and sorted by that
            // lambda. Index 0 is the source-to-projection lambda and index 1 is the
            // projection-to-destination lambda.
            List<IGrouping<LambdaIdentifier, FlowGraphItem>> flowGraphGoupItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            if (flowGraphGoupItemsGroups.Count < 1)
                return;

            // Ties are broken by taking the smallest target index. For example, if source 2 links
            // to projections 5 and 3, projection 3 is chosen. First throws if the consumed node
            // has no outgoing item in lambda group 0.
            NodeIdentifier selectedProjectionNodeIdentifier = GetFirstConnectedProjectionNodeIdentifierByConsumedIdentifier(consumedNodeIdentifier, flowGraphGoupItemsGroups);

            AddConnectionFromSourceToProjectionTreeForSelectedGraph(consumedNodeIdentifier, flowGraphGoupItemsGroups, selectedProjectionNodeIdentifier, sourceToProjectionConnections);

            // With a single lambda group the method stops after the source links and does not
            // update the orchestrator.
            if (flowGraphGoupItemsGroups.Count < 2)
                return;

            // The destination is chosen from the chosen projection, not from the consumed node.
            // This keeps the highlighted path connected.
            NodeIdentifier selectedDestinationNodeIdentifier = GetFirstSelectedDestinationNodeIdentifier(flowGraphGoupItemsGroups, selectedProjectionNodeIdentifier);

            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(flowGraphGoupItemsGroups, selectedProjectionNodeIdentifier, selectedDestinationNodeIdentifier, projectionToDestinationConnections);

            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                consumedNodeIdentifier?.IndexInOperatorLambda,
                consumedNodeIdentifier,
                selectedDestinationNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// OrderBy sorts by LambdaIdentifier's default comparison, which fixes which lambda ends up
        /// at index 0 and which at 1.
        /// </summary>
        private static List<IGrouping<LambdaIdentifier, FlowGraphItem>> GetFlowGraphGoupItemsGroupByLambdaIdentifier(FlowGraphGroup groupWithSelectedItem)
        {
            return groupWithSelectedItem.GroupBy(i => i.SourceNodeIdentifier.ToLambdaIdentifier()).OrderBy(g => g.Key).ToList();
        }

        /// <summary>
        /// Draws every link of lambda group 0 and marks as selected only the link whose two ends
        /// match the given pair. The touched source and projection items are highlighted, and the
        /// counts are set from the distinct indexes.
        /// </summary>
        private void AddConnectionFromSourceToProjectionTreeForSelectedGraph(NodeIdentifier consumedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups, NodeIdentifier selectedProjectionNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections)
        {
            int? selectedProjectionNodeIndex = null;
            int? selectedSourceNodeIndex = null;

            var uniqueSourceIndexes = new List<int>();
            var uniqueTargetIndexes = new List<int>();
            // Items index Root.Children by IndexInOperatorLambda, so every index must fall inside
            // the matching tree's child list.
            foreach (FlowGraphItem item in selectedFlowGraphItemsGroups[LambdaIndex])
            {
                // If either identifier is null, no link matches and nothing is selected in either
                // tree.
                bool isSelectedConnection = item.SourceNodeIdentifier == consumedNodeIdentifier && item.TargetNodeIdentifier == selectedProjectionNodeIdentifier;

                // These lists may hold repeats until Distinct below. For example, source 1 linked
                // to projections 0 and 2 adds 1 twice but is counted once.
                uniqueSourceIndexes.Add(item.SourceNodeIdentifier.IndexInOperatorLambda);
                uniqueTargetIndexes.Add(item.TargetNodeIdentifier.IndexInOperatorLambda);

                if (isSelectedConnection)
                {
                    selectedSourceNodeIndex = item.SourceNodeIdentifier.IndexInOperatorLambda;
                    selectedProjectionNodeIndex = item.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                // The final true marks the link as part of the selected group. Links from other
                // groups pass false.
                sourceToProjectionConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda],
                    item.SourceNodeIdentifier.IndexInOperatorLambda,
                    ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda],
                    item.TargetNodeIdentifier.IndexInOperatorLambda,
                    isSelectedConnection,
                    true));
            }

            // The counts are the number of distinct items touched, not the number of links.
            var distinctSelectedSourceIndexes = uniqueSourceIndexes.Distinct().ToArray();
            var distinctSelectedTargetIndexes = uniqueTargetIndexes.Distinct().ToArray();
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = distinctSelectedSourceIndexes.Length;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = distinctSelectedTargetIndexes.Length;
            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, distinctSelectedSourceIndexes);
            HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, distinctSelectedTargetIndexes);
            // A null index, when no link was selected, selects nothing in that tree.
            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, selectedSourceNodeIndex);
            SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, selectedProjectionNodeIndex);
        }

        /// <summary>
        /// Mirrors the source-side method for lambda group 1. It takes both identifiers explicitly
        /// because callers choose the destination in different ways.
        /// </summary>
        private void AddConnectionFromProjectionToDestinationTreeForSelectedGraph(List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups, NodeIdentifier selectedProjectionNodeIdentifier, NodeIdentifier selectedDestinationNodeIdentifier, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            int? selectedDestinationNodeIndex = null;

            var selectedDestinationIndexes = new List<int>();
            foreach (FlowGraphItem item in selectedFlowGraphItemsGroups[1])
            {
                // A link is selected only when its projection end and destination end both match.
                // Every other link in the group is drawn unselected.
                bool isSelectedConnection = item.SourceNodeIdentifier == selectedProjectionNodeIdentifier && item.TargetNodeIdentifier == selectedDestinationNodeIdentifier;

                // Only destination indexes are gathered here, because the projection highlight and
                // count were set when the source side was drawn.
                selectedDestinationIndexes.Add(item.TargetNodeIdentifier.IndexInOperatorLambda);

                if (isSelectedConnection)
                {
                    selectedDestinationNodeIndex = item.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                projectionToDestinationConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda],
                    item.SourceNodeIdentifier.IndexInOperatorLambda,
                    ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda],
                    item.TargetNodeIdentifier.IndexInOperatorLambda,
                    isSelectedConnection,
                    true));
            }

            // Several projections can feed the same destination, so Distinct gives the true item
            // count.
            var distinctSelectedDestinationIndexes = selectedDestinationIndexes.Distinct().ToArray();
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = distinctSelectedDestinationIndexes.Length;
            HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, distinctSelectedDestinationIndexes);
            SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, selectedDestinationNodeIndex);
        }

        private static NodeIdentifier GetFirstSelectedDestinationNodeIdentifier(List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups, NodeIdentifier selectedProjectionNodeIdentifier)
        {
            // Returns the lowest destination index fed by the projection, for example 1 when the
            // projection feeds destinations 4 and 1. First throws if the projection has no
            // outgoing item in lambda group 1.
            NodeIdentifier selectedDestinationNodeIdentifier = selectedFlowGraphItemsGroups[1].Where(i => i.SourceNodeIdentifier == selectedProjectionNodeIdentifier).OrderBy(i => i.TargetNodeIdentifier.IndexInOperatorLambda).First().TargetNodeIdentifier;

            return selectedDestinationNodeIdentifier;
        }

        /// <summary>
        /// Searches lambda group 0 for items leaving the consumed node and returns the target with
        /// the smallest index.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProjectionNodeIdentifierByConsumedIdentifier(NodeIdentifier consumedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            var result = selectedFlowGraphItemsGroups[LambdaIndex].Where(i => i.SourceNodeIdentifier == consumedNodeIdentifier).OrderBy(i => i.TargetNodeIdentifier.IndexInOperatorLambda).First().TargetNodeIdentifier;
            return result;
        }

        /// <summary>
        /// This is the reverse lookup in lambda group 0: the source with the smallest index among
        /// the items entering the projection node.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(NodeIdentifier projectionNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            NodeIdentifier selectedConsumedNodeIdentifier = selectedFlowGraphItemsGroups[LambdaIndex].Where(i => i.TargetNodeIdentifier == projectionNodeIdentifier).OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First().SourceNodeIdentifier;

            return selectedConsumedNodeIdentifier;
        }

        /// <summary>
        /// The variable name says consumed, but the identifier returned is the projection source of
        /// lambda group 1 with the smallest index that feeds the produced node.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProjectionNodeIdentifierByProducedIdentifier(NodeIdentifier producedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            NodeIdentifier selectedConsumedNodeIdentifier = selectedFlowGraphItemsGroups[1].Where(i => i.TargetNodeIdentifier == producedNodeIdentifier).OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First().SourceNodeIdentifier;

            return selectedConsumedNodeIdentifier;
        }

        /// <summary>
        /// Sorts unselected links into panes by their source operator compared with the selected
        /// operation. Earlier operators give source-to-projection links, the selected operator
        /// gives projection-to-destination links, and later operators are skipped.
        /// </summary>
        private void AddConnectionsForNotSelectedGroups(IEnumerable<FlowGraphGroup> groups, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            var selectedOperatorIndex = ExpressionResultsViewModel.SelectedPart.OperationIndex;
            foreach (FlowGraphGroup group in groups)
            {
                foreach (FlowGraphItem item in group)
                {
                    // Both final flags are false: the link is neither the selected link nor part
                    // of the selected group.
                    if (item.SourceNodeIdentifier.OperatorIndex < selectedOperatorIndex)
                    {
                        sourceToProjectionConnections.Add(new WatchTreeNodesConnection(
                            ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda],
                            item.SourceNodeIdentifier.IndexInOperatorLambda,
                            ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda],
                            item.TargetNodeIdentifier.IndexInOperatorLambda, false, false));
                    }

                    else if (item.SourceNodeIdentifier.OperatorIndex == selectedOperatorIndex)
                    {
                        // An item whose source belongs to the selected operation runs from a
                        // projection item to a destination item.
                        projectionToDestinationConnections.Add(new WatchTreeNodesConnection(
                            ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda],
                            item.SourceNodeIdentifier.IndexInOperatorLambda,
                            ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda],
                            item.TargetNodeIdentifier.IndexInOperatorLambda, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// The navigationInfo argument is not read here. Unselected groups are drawn first, then
        /// the produced node's group.
        /// </summary>
        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            var selectedProducedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            FlowGraphGroup groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, selectedProducedNodeIdentifier);

            var sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            var projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            var notSselectedGroups = allGroups.Except(new[] { groupWithSelectedItem });
            AddConnectionsForNotSelectedGroups(notSselectedGroups, sourceToProjectionConnections, projectionToDestinationConnections);

            // Handles a produced node that belongs to no group as well as one inside a group.
            VisualizeSelectedGroupByProducedIdentifier(groupWithSelectedItem, selectedProducedNodeIdentifier, sourceToProjectionConnections, projectionToDestinationConnections);

            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Walks backwards from the produced node: to its projection, and then to that projection's
        /// consumed source. The destination side is drawn first because the projection is found
        /// from it.
        /// </summary>
        private void VisualizeSelectedGroupByProducedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier producedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            // A produced node outside every group is shown alone in the destination tree, and the
            // other two panes are cleared and counted as zero.
            if (groupWithSelectedItem == null)
            {
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = producedNodeIdentifier?.IndexInOperatorLambda == null ? 0 : 1;
                ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = 0;
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = 0;
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier == null ? new int[0] : new[] { producedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, new int[] { });
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier?.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);

                // Reports no source index, the produced identifier in the middle argument, and its
                // own destination index.
                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                    null,
                    producedNodeIdentifier,
                    producedNodeIdentifier?.IndexInOperatorLambda);
                return;
            }
            List<IGrouping<LambdaIdentifier, FlowGraphItem>> flowGraphGoupItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            // Unlike the other two paths, this one needs at least two lambda groups before doing
            // anything. Lambda group 1 is where the search starts.
            if (flowGraphGoupItemsGroups.Count < 2)
                return;

            // The projection with the smallest index that feeds the produced node. First throws if
            // none does.
            NodeIdentifier selectedProjectionNodeIdentifier = GetFirstConnectedProjectionNodeIdentifierByProducedIdentifier(producedNodeIdentifier, flowGraphGoupItemsGroups);

            // Selects exactly the projection-to-produced link that was found, since
            // producedNodeIdentifier is passed as the destination.
            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(flowGraphGoupItemsGroups, selectedProjectionNodeIdentifier, producedNodeIdentifier, projectionToDestinationConnections);

            // Lambda group 0 must hold a link into the chosen projection, or First throws.
            NodeIdentifier selectedConsumedNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(selectedProjectionNodeIdentifier, flowGraphGoupItemsGroups);

            AddConnectionFromSourceToProjectionTreeForSelectedGraph(selectedConsumedNodeIdentifier, flowGraphGoupItemsGroups, selectedProjectionNodeIdentifier, sourceToProjectionConnections);

            // Here the orchestrator is always updated once a group with two lambda groups is
            // found, unlike the early returns in the other two paths.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                selectedConsumedNodeIdentifier?.IndexInOperatorLambda,
                producedNodeIdentifier,
                producedNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Returns true while any of the three tree view models is missing, because every selection
        /// path reads Root.Children from all three trees.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            return (ExpressionResultsViewModel.SourceTreeViewModel == null || ExpressionResultsViewModel.ProjectionTreeViewModel == null || ExpressionResultsViewModel.DestinationTreeViewModel == null);
        }
    }
}

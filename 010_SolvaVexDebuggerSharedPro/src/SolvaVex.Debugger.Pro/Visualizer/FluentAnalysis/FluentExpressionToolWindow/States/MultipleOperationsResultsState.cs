/*
 * Shows how the items entering one step of a fluent chain flow to the items leaving a later step,
 * and draws links between the two watch trees. The constructor orders the selected and pinned
 * steps into a source and a target step. ShowResults fills the two trees and draws the first
 * links. ConstructGroupsForMultipleOperations builds the link groups once, by joining each step's
 * groups end to end through shared flow nodes and then merging groups that share a node. The
 * node-selection handlers reuse those cached groups to highlight one group and to update the
 * orchestrator's selection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods; // for ForEach (it imported ApprovalUtilities.Utilities, which this assembly does not reference)

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    internal class MultipleOperationsResultsState : OperationResultsBaseState
    {
        /// <summary>
        /// Taken from the view model at construction; supplies the invocation parts that are looked
        /// up by operation index.
        /// </summary>
        private IFluentPartState _fluentPartState;
        
        /// <summary>
        /// The lower of the two chosen step indexes; the groups are built from this step through
        /// _targetOperationIndex inclusive.
        /// </summary>
        private int _sourceOperationIndex;
        private int _targetOperationIndex;

        /// <summary>
        /// Raw indexes as passed in; either may be the larger, so the code uses the ordered pair
        /// above instead.
        /// </summary>
        private int _selectedPartIndex;
        private int _pinnedPartIndex;
        
        private FluentPart _sourcePart;
        private FluentPart _targetPart;
        /// <summary>
        /// Set by ShowResults; AddConnections draws nothing while it is false, so the groups are
        /// never built when either side has no results.
        /// </summary>
        private bool _connectionsExist;

        /// <summary>
        /// Built on first use by AddConnections and reused for every later selection in this state;
        /// stays null until then.
        /// </summary>
        private IEnumerable<FlowGraphGroup> _groups = null;

        private readonly string SelectManyAfterGroupbyWarning =
            "This is a special scenario where we can't highlight connections because an item was split by \"SelectMany\" and then the many items were again grouped with \"GroupBy\". " +
            "But, the split caused the same original item to go to different groups. So now everything is connected to everything.";

        /// <summary>
        /// First throws if no selected invocation part has the required operation index, so both
        /// steps must be present in SelectedInvocationParts.
        /// </summary>
        public MultipleOperationsResultsState(FluentExpressionResultsViewModel expressionResultsViewModel, int selectedPartIndex, int pinnedPartIndex) : base(expressionResultsViewModel)
        {
            _fluentPartState = ExpressionResultsViewModel.FluentPartState;

            _selectedPartIndex = selectedPartIndex;
            _pinnedPartIndex = pinnedPartIndex;

            _sourceOperationIndex = Math.Min(_selectedPartIndex, _pinnedPartIndex);
            _targetOperationIndex = Math.Max(_selectedPartIndex, _pinnedPartIndex);

            _sourcePart = _fluentPartState.SelectedInvocationParts.First(p => p.OperationIndex == _sourceOperationIndex);
            _targetPart = _fluentPartState.SelectedInvocationParts.First(p => p.OperationIndex == _targetOperationIndex);
        }

        public override void ShowResults()
        {
            // Counts are cleared here and set again only when a node is selected and highlighted.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            var sourceLoop = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(_sourcePart);
            var destinationLoop = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(_targetPart);

            // The source tree shows the first execution result of the source step and the
            // destination tree shows the last result of the target step; an empty result list
            // leaves that tree with the empty placeholder value.
            var source = sourceLoop.FirstOrDefault()?.ChangeDisplayName("Source");
            var destination = destinationLoop.LastOrDefault()?.ChangeDisplayName("Result");
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = source == null ? EmptyDataValueForeWatchControl : new IDataValue[] { source };
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = destination == null ? EmptyDataValueForeWatchControl : new IDataValue[] { destination };

            // Links need items on both sides, so this is true only when both result lists are
            // non-empty.
            _connectionsExist = sourceLoop.Count() > 0 && destinationLoop.Count() > 0;
            AddConnections(null);
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithResults;
        }

        /// <summary>
        /// Rebuilds the full link collection; a null selectedIndex draws every link without
        /// highlight, otherwise only links in the group that holds the selected node are
        /// highlighted.
        /// </summary>
        private void AddConnections(SelectedNodeIndex selectedIndex)
        {
            if(!_connectionsExist)
            {
                return;
            }

            if (_groups == null)
            {
                _groups = ConstructGroupsForMultipleOperations();
            }
            // The check runs on each call, so the warning is shown again after every redraw while
            // the groups are many-to-many.
            var groupbyAfterSelectMany = IsGroupbyAfterSelectMany(_groups);
            if (groupbyAfterSelectMany)
            {
                ExpressionResultsViewModel.WarningOnBottom = SelectManyAfterGroupbyWarning;
            }
            var selectedGroup = selectedIndex == null ? null : FindAllSourceIndexesInGroup(selectedIndex, _groups);

            var connections = new List<WatchTreeNodesConnection>();
            foreach (var group in _groups)
            {
                foreach (var item in group)
                {
                    var sourceIndex = item.SourceNodeIdentifier.IndexInOperatorLambda;
                    var targetIndex = item.TargetNodeIdentifier.IndexInOperatorLambda;

                    // Links are compared by group reference, so every item of the matched group is
                    // highlighted together.
                    var isSelected = group == selectedGroup;

                    // In the many-to-many case every item would share one highlight, so
                    // highlighting is turned off entirely.
                    if(groupbyAfterSelectMany)
                    {
                        isSelected = false;
                    }
                    // Each item's index in its operator lambda is used directly as the child
                    // position under each tree root, so it must be within Root.Children of that
                    // tree.
                    connections.Add(
                        new WatchTreeNodesConnection(
                            ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[sourceIndex], 
                            item.SourceNodeIdentifier.IndexInOperatorLambda, 
                            ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[targetIndex], 
                            item.TargetNodeIdentifier.IndexInOperatorLambda, 
                            isSelected, 
                            isSelected));
                }

                ExpressionResultsViewModel.SourceToDestinationConnections = new System.Collections.ObjectModel.ObservableCollection<WatchTreeNodesConnection>(connections);
            }
        }

        /// <summary>
        /// A group is many-to-many when its edges have at least two distinct source nodes and at
        /// least two distinct target nodes; for example edges A to X and B to Y qualify, while A to
        /// X and A to Y do not.
        /// </summary>
        private bool IsGroupbyAfterSelectMany(IEnumerable<FlowGraphGroup> groups)
        {
            var res = false;
            // Groups are checked in parallel and the loop is asked to stop at the first group that
            // qualifies.
            Parallel.ForEach(groups, (group, state) =>
            {
                var sourceItems = group.Select(fgi => fgi.Edge.Source).Distinct();
                var targetsItems = group.Select(fgi => fgi.Edge.Target).Distinct();
                if (sourceItems.Count() >= 2 && targetsItems.Count() >= 2)
                {
                    res = true;
                    state.Break();
                }
            });
            return res;
        }

        /// <summary>
        /// Returns the first group holding an item whose source index (for a source selection) or
        /// target index (for a destination selection) equals the selected index, or null when none
        /// does.
        /// </summary>
        private FlowGraphGroup FindAllSourceIndexesInGroup(SelectedNodeIndex selectedNodeIndex, IEnumerable<FlowGraphGroup> groups)
        {
            foreach (var group in groups)
            {
                foreach (var item in group)
                {
                    if (selectedNodeIndex.IsSource)
                    {
                        if (item.SourceNodeIdentifier.IndexInOperatorLambda != selectedNodeIndex.Index)
                        {
                            continue;
                        }
                        return group;
                    }
                    else
                    {
                        if (item.TargetNodeIdentifier.IndexInOperatorLambda != selectedNodeIndex.Index)
                        {
                            continue;
                        }
                        return group;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the groups of every step from source to target; for steps 1 to 3 that is three
        /// sets, for steps 1, 2 and 3.
        /// </summary>
        private IEnumerable<FlowGraphGroup> ConstructGroupsForMultipleOperations()
        {
            List<IEnumerable<FlowGraphGroup>> multipleOperationalGroup = new List<IEnumerable<FlowGraphGroup>>();

            for (var i = _sourceOperationIndex; i <= _targetOperationIndex; i++)
            {
                multipleOperationalGroup.Add(ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(i));
            }

            if (multipleOperationalGroup.Count == 0)
            {
                return new List<FlowGraphGroup>();
            }

            // Each step's groups are first reduced to direct links from its first node column to
            // its last.
            multipleOperationalGroup = multipleOperationalGroup.Select(gr => FlattenGroupsWithProjectionIntoRegularConsumerProduced(gr)).ToList();
            var res = multipleOperationalGroup[0];
            var index = 1;
            // An empty first set would join to nothing, so the chain starts from the second set
            // instead.
            if (res.Count() == 0)
            {
                res = multipleOperationalGroup[1];
                index++;
            }
            // Folding left to right joins each result with the next step, so after the loop each
            // item links a node of the source step's input to a node of the target step's output.
            for (var i = index; i < multipleOperationalGroup.Count; i++)
            {
                res = UnifyGroups(res, multipleOperationalGroup[i]);
            }

            return UnifyGroupsWithMatchingItems(res);
        }

        /// <summary>
        /// Nodes are put into columns keyed by operator index times 1000 plus lambda index, so
        /// operator 2, lambda 1 gives column 2001.
        /// </summary>
        private IEnumerable<FlowGraphGroup> FlattenGroupsWithProjectionIntoRegularConsumerProduced(IEnumerable<FlowGraphGroup> groups)
        {
            var numOfVerticalGroups =
                groups
                    .SelectMany(el => el)
                    .SelectMany(el => new NodeIdentifier[] { el.SourceNodeIdentifier, el.TargetNodeIdentifier })
                    .GroupBy(nodeIdentifier => nodeIdentifier.OperatorIndex * 1000 + nodeIdentifier.LambdaIndex).Count();

            // With fewer than three columns the groups already link one column to the next and are
            // returned unchanged.
            if (numOfVerticalGroups < 3)
            {
                return groups;
            }

            var sources = new List<FlowGraphGroup>();
            var targets = new List<FlowGraphGroup>();

            foreach (var group in groups)
            {
                // GroupBy keeps keys in order of first appearance, so First and Last below are the
                // earliest and latest columns met in this group's items.
                var verticalsLocal =
                    group
                        .SelectMany(el => new NodeIdentifier[] { el.SourceNodeIdentifier, el.TargetNodeIdentifier })
                        .GroupBy(nodeIdentifier => nodeIdentifier.OperatorIndex * 1000 + nodeIdentifier.LambdaIndex)
                        .ToList();

                // Items starting in the first column form the source half and items ending in the
                // last column form the target half; UnifyGroups then joins them through the middle
                // nodes into direct items.
                var newSource = group.Where(gfi => verticalsLocal.First().Contains(gfi.SourceNodeIdentifier));
                var newTarget = group.Where(gfi => verticalsLocal.Last().Contains(gfi.TargetNodeIdentifier));

                sources.Add(new FlowGraphGroup(newSource));
                targets.Add(new FlowGraphGroup(newTarget));
            }

            return UnifyGroups(sources, targets);
        }

        /// <summary>
        /// Groups that share a source node or a target node are merged into one, so one item never
        /// ends up split across two groups.
        /// </summary>
        private IEnumerable<FlowGraphGroup> UnifyGroupsWithMatchingItems(IEnumerable<FlowGraphGroup> input)
        {
            var list = input.ToList();
            var uniSet = new HashSet<TwoGroups>();
            // Every item is paired with its group and sorted by a key of operator times 10,000,000
            // plus lambda times 5,000,000 plus index; operator 2, lambda 1, index 7 gives
            // 25,000,007, so items with the same source node sit next to each other.
            var groupsOfSameSource = list.SelectMany(gr => gr.Select(fgi => new KeyValuePair<FlowGraphGroup, FlowGraphItem>(gr, fgi))).OrderBy(fgi => fgi.Value.SourceNodeIdentifier.OperatorIndex* 10000000L + fgi.Value.SourceNodeIdentifier.LambdaIndex * 5000000L + fgi.Value.SourceNodeIdentifier.IndexInOperatorLambda).ToList();
            for (var i = 0; i < groupsOfSameSource.Count - 1; i++)
            {
                var grOne = groupsOfSameSource[i];
                var grTwo = groupsOfSameSource[i + 1];

                // Two neighbours with the same source node but in different groups mark those
                // groups to be merged.
                if (grOne.Value.SourceNodeIdentifier == grTwo.Value.SourceNodeIdentifier && grOne.Key != grTwo.Key)
                {
                    uniSet.Add(new TwoGroups {Group1 = grOne.Key, Group2 = grTwo.Key});
                }
            }

            // The same sort and scan is repeated on target nodes, adding more pairs to merge.
            var groupsOfSameTarget = list.SelectMany(gr => gr.Select(fgi => new KeyValuePair<FlowGraphGroup, FlowGraphItem>(gr, fgi))).OrderBy(fgi => fgi.Value.TargetNodeIdentifier.OperatorIndex* 10000000L + fgi.Value.TargetNodeIdentifier.LambdaIndex * 5000000L + fgi.Value.TargetNodeIdentifier.IndexInOperatorLambda).ToList();
            for (var i = 0; i < groupsOfSameTarget.Count - 1; i++)
            {
                var grOne = groupsOfSameTarget[i];
                var grTwo = groupsOfSameTarget[i + 1];

                if (grOne.Value.TargetNodeIdentifier == grTwo.Value.TargetNodeIdentifier && grOne.Key != grTwo.Key)
                {
                    uniSet.Add(new TwoGroups {Group1 = grOne.Key, Group2 = grTwo.Key});
                }
            }

            // Each pair joins every existing set that already holds either group; the first such
            // set absorbs the pair and the other matching sets, which are removed, so linked pairs
            // end up in one set.
            var toUnify = new List<HashSet<FlowGraphGroup>>();
            foreach (var uni in uniSet)
            {
                var matchingSets = toUnify.Where(gr => gr.Contains(uni.Group1) || gr.Contains(uni.Group2)).ToList();
                var group = matchingSets.FirstOrDefault();
                if (group != null)
                {
                    group.Add(uni.Group1);
                    group.Add(uni.Group2);
                    foreach (var other in matchingSets.Skip(1))
                    {
                        group.UnionWith(other);
                        toUnify.Remove(other);
                    }
                }
                else
                {
                    var newGroup = new HashSet<FlowGraphGroup>();
                    newGroup.Add(uni.Group1);
                    newGroup.Add(uni.Group2);
                    toUnify.Add(newGroup);
                }
            }

            // Groups in no pair are kept as they are, and each set becomes one new group holding
            // all items of its members.
            var finalUnifiedGroups = new List<FlowGraphGroup>();
            var allGroupsInUnifications = new HashSet<FlowGraphGroup>(toUnify.SelectMany(gr => gr).Distinct());
            finalUnifiedGroups.AddRange(list.Where(gr => !allGroupsInUnifications.Contains(gr)));

            foreach (var group in toUnify)
            {
                var newGroup = new FlowGraphGroup();
                foreach (var gr in group)
                {
                    newGroup.AddRange(gr);
                }
                finalUnifiedGroups.Add(newGroup);
            }

            return finalUnifiedGroups;
        }

        /// <summary>
        /// A pair of groups found to share a node; Equals matches two pairs only when both groups
        /// are the same and in the same order.
        /// </summary>
        private class TwoGroups : IEqualityComparer<TwoGroups>
        {
            public FlowGraphGroup Group1 { get; set; }
            public FlowGraphGroup Group2 { get; set; }

            public bool Equals(TwoGroups x, TwoGroups y)
            {
                return x.Group1 == y.Group1 && x.Group2 == y.Group2;
            }

            public int GetHashCode(TwoGroups obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        /// <summary>
        /// Builds a new group holding items with the same node identifiers and edges as the given
        /// one.
        /// </summary>
        private static FlowGraphGroup CloneGroup( FlowGraphGroup currGroup)
        {
            var newGroup = new FlowGraphGroup();

            currGroup.ForEach(fgi => newGroup.Add(fgi.SourceNodeIdentifier, fgi.TargetNodeIdentifier, fgi.Edge));

            return newGroup;
        }

        /// <summary>
        /// Joins two layers of groups: a source item whose edge ends at a flow node is combined
        /// with every target item whose edge starts there, so A to B and B to C become A to C.
        /// </summary>
        private List<FlowGraphGroup> UnifyGroups(IEnumerable<FlowGraphGroup> source, IEnumerable<FlowGraphGroup> target)
        {
            // Maps each flow node that starts an edge in a target group to the first target group
            // found with it; later groups with the same node are not recorded.
            var targetSourceToGroup = new Dictionary<FlowNode, FlowGraphGroup>();
            foreach (var gr in target)
            {
                gr.Select(fgi => fgi.Edge.Source).ForEach(flowNode =>
                {
                    if (!targetSourceToGroup.ContainsKey(flowNode))
                    {
                        targetSourceToGroup.Add(flowNode, gr);
                    }
                });
            }

            var unified = new ConcurrentBag<FlowGraphGroup>();
            // Source groups are processed in parallel into a concurrent bag, so the order of the
            // returned groups is not fixed.
            Parallel.ForEach(source, srcItem =>
            {
                var sTo = srcItem.Select(fgi => fgi.Edge.Target).ToList();
                var groupsSharedWithSource = new HashSet<FlowGraphGroup>();
                foreach (var flowNode in sTo)
                {
                    if (targetSourceToGroup.TryGetValue(flowNode, out var group))
                    {
                        groupsSharedWithSource.Add(group);
                    }
                }

                // A source group whose edges reach no target group yields nothing and is dropped
                // from the result.
                if (groupsSharedWithSource.Count() > 0)
                {
                    var unifiedGroup = new FlowGraphGroup();
                    foreach (var group in groupsSharedWithSource)
                    {
                        foreach (var flowGraphItemInSource in srcItem)
                        {
                            var matchingItemsInTarget = group.Where(item => item.Edge.Source == flowGraphItemInSource.Edge.Target);
                            foreach (var flowGraphItemInTarget in matchingItemsInTarget)
                            {
                                unifiedGroup.Add(flowGraphItemInSource.SourceNodeIdentifier, flowGraphItemInTarget.TargetNodeIdentifier,
                                    // The extension's edges hold no item (items stay in the debugged program) and are real by their nodes.
                                    new FlowEdge(0, flowGraphItemInSource.Edge.Source, flowGraphItemInTarget.Edge.Target));
                            }
                        }
                    }

                    unified.Add(unifiedGroup);
                }
            });

            return unified.ToList();

        }

        /// <summary>
        /// Resets both trees to the empty placeholder value.
        /// </summary>
        public override void ClearData()
        {
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        /// <summary>
        /// The selected destination node redraws the links with its group highlighted; a node
        /// without an index only redraws and refreshes annotations.
        /// </summary>
        public override void OnDestinationNodeSelected(object node)
        {
            var currIndex = GetNodeIndex(node);
            AddConnections(currIndex == null? null: new SelectedNodeIndex{Index = currIndex.Value, IsSource = false});
            if (currIndex == null)
            {
                ExpressionResultsViewModel.FluentOrchestrator.UpdateAnnotations();
                return;
            }

            
            var sourceNodeIdentifier = FindSourceNodeIdentifierByTarget(currIndex);
            HighlightAndColorizeAccordingToSourceIndex(sourceNodeIdentifier, currIndex);
        }

        /// <summary>
        /// Returns null before the groups are built, for no index, or when no group has an item
        /// with that target index; otherwise the source identifier of that group's first item.
        /// </summary>
        private NodeIdentifier FindSourceNodeIdentifierByTarget(int? currIndex)
        {
            if (_groups == null)
            {
                return null;
            }

            if (currIndex == null)
            {
                return null;
            }

            var tupleList = _groups.FirstOrDefault(gr => gr.Select(group => group.TargetNodeIdentifier.IndexInOperatorLambda).Contains(currIndex.Value));

            if (tupleList == null)
            {
                return null;
            }

            return tupleList.Select(gfi => gfi.SourceNodeIdentifier).First();
        }

        /// <summary>
        /// The selected source index is turned into a node identifier of the source step through
        /// the graph analyzer, and no target index is passed, so the destination selection falls
        /// back to the first highlighted target.
        /// </summary>
        public override void OnSourceNodeSelected(object node)
        {
            var currIndex = GetNodeIndex(node);
            AddConnections(currIndex == null? null: new SelectedNodeIndex{Index = currIndex.Value, IsSource = true});
            if (currIndex == null)
            {
                ExpressionResultsViewModel.FluentOrchestrator.UpdateAnnotations();
                return;
            }

            var consumedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(_sourceOperationIndex, currIndex.Value);
            HighlightAndColorizeAccordingToSourceIndex(consumedNodeIdentifier, null);
        }

        private void HighlightAndColorizeAccordingToSourceIndex(NodeIdentifier consumedNodeIdentifier, int? targetIndex)
        {
            // The operation index is raised to at least 1, so a source step of 0 uses the part and
            // groups of step 1.
            var operationIndex = Math.Max(1, _sourceOperationIndex);
            var sourcePart = _fluentPartState.SelectedInvocationParts.First(p => p.OperationIndex == operationIndex);
            var currGroup = GetGroupFromSourceNode(operationIndex, consumedNodeIdentifier);
            var firstSourceIndex = GetFirstSourceNodeIndexInSameGroup(operationIndex, consumedNodeIdentifier);

            // With no identifier nothing is highlighted or selected, but the orchestrator is still
            // updated below.
            if (consumedNodeIdentifier != null)
            {
                // When no cached group holds the node, only that source node is highlighted and no
                // destination node is.
                var highlightedSourceIndexes = currGroup == null? new int[]{consumedNodeIdentifier.IndexInOperatorLambda} : currGroup.Select(fgi => fgi.SourceNodeIdentifier.IndexInOperatorLambda).ToArray();
                var highlightedTargetIndexes = currGroup == null? new int[]{} : currGroup.Select(fgi => fgi.TargetNodeIdentifier.IndexInOperatorLambda).ToArray();
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = highlightedSourceIndexes.Length;
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = highlightedTargetIndexes.Length;
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, highlightedSourceIndexes);
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, highlightedTargetIndexes);
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier.IndexInOperatorLambda);
                // The destination selection uses the given target index, else the first
                // highlighted target, else nothing.
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, targetIndex ?? (highlightedTargetIndexes.Length == 0? (int?)null : highlightedTargetIndexes[0]));
            }

            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesInternal(sourcePart, consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, firstSourceIndex, false);
        }

        /// <summary>
        /// Looks up the cached chained groups, returning the first whose items include the given
        /// source identifier, or null.
        /// </summary>
        private FlowGraphGroup GetGroupFromSourceNode(int operationIndex, NodeIdentifier sourceNodeIdentifier)
        {
            if (_groups.Count() == 0 && operationIndex == 0)
            {
                return null;
            }

            return _groups.FirstOrDefault(gr => gr.Any(fgi => fgi.SourceNodeIdentifier == sourceNodeIdentifier));
        }

        /// <summary>
        /// Uses the analyzer's groups for this single step, not the cached chained ones, and
        /// returns the target index of the first item in the matching group; null when no group
        /// matches, and 0 for an empty group.
        /// </summary>
        private int? GetFirstSourceNodeIndexInSameGroup(int operationIndex, NodeIdentifier currNodeIdentifier)
        {
            var tupleList = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(operationIndex).FirstOrDefault(gr => gr.Any(fgi => fgi.SourceNodeIdentifier == currNodeIdentifier));

            if (tupleList == null)
            {
                return null;
            }

            return tupleList.Select(fgi => fgi.TargetNodeIdentifier.IndexInOperatorLambda).FirstOrDefault();
        }

        /// <summary>
        /// Projected-node selection and the consumed and produced selection hooks below all just
        /// redraw every link without highlight.
        /// </summary>
        public override void OnProjectedNodeSelected(object node)
        {
            AddConnections(null);
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            AddConnections(null);
        }

        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            AddConnections(null);
        }

        /// <summary>
        /// Selection in this state is applied at once rather than deferred.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            return false;
        }

        /// <summary>
        /// No navigation info is offered for either side in this state.
        /// </summary>
        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// The index of a selected node and whether it is in the source tree or in the destination
        /// tree.
        /// </summary>
        private class SelectedNodeIndex
        {
            public int Index { get; set; }
            public bool IsSource { get; set; }
        }
    }
}

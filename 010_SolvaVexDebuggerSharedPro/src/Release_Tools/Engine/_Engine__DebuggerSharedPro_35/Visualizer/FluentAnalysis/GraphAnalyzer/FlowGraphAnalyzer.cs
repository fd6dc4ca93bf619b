/*
 * Indexes the real vertices of a flow graph by operation, lambda and position, and answers lookups
 * between flow nodes and those positional identifiers. Both constructors fill two mirror
 * dictionaries once, so later changes to the proxy's vertices are not reflected in them. Node
 * queries turn an operation index into the consumed, produced or lambda identifier the proxy
 * reports and then look up slots within it. Group queries split real edges into FlowGraphGroup
 * sets, either by the operator's connection type or by a connected-component walk in the nested
 * AllGroupsFinder. Their results are cached per operation and per identifier pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer
{
    public class FlowGraphAnalyzer
    {
        /// <summary>
        /// Shared instance over an empty proxy: IsEmpty is true and identifier lookups find no
        /// slot. Its group caches are shared by every user of this field.
        /// </summary>
        public static readonly FlowGraphAnalyzer EmptyGraph;

        static FlowGraphAnalyzer()
        {
            EmptyGraph = new FlowGraphAnalyzer(new FlowGraphProxy());
        }

        /// <summary>
        /// Counts all vertices, real or not, so a graph holding only non-real vertices is not
        /// empty.
        /// </summary>
        public bool IsEmpty => !_flowGraph.Vertices.Any();

        [NotNull]
        public FlowGraphProxy Graph => _flowGraph;
        private readonly FlowGraphProxy _flowGraph;
        /// <summary>
        /// Maps a slot (operation index, lambda index, position within that lambda) to its real
        /// node. The position is a 0-based rank by FlowNode.Index, not the Index itself.
        /// </summary>
        private readonly Dictionary<NodeIdentifier, FlowNode> _mapOperatorAndIndexToNode = new Dictionary<NodeIdentifier, FlowNode>();
        /// <summary>
        /// Inverse of the map above, holding the same pairs. Both maps are filled together and only
        /// for vertices whose RealNode is true.
        /// </summary>
        private readonly Dictionary<FlowNode, NodeIdentifier> _mapNodeToOperatorAndIndex = new Dictionary<FlowNode, NodeIdentifier>();
        /// <summary>
        /// Groups keyed by the consumed and produced lambda pair, shared by every operation that
        /// resolves to the same pair.
        /// </summary>
        private readonly Dictionary<Tuple<LambdaIdentifier, LambdaIdentifier>, List<FlowGraphGroup>> _calculatedGroupsCache = new Dictionary<Tuple<LambdaIdentifier, LambdaIdentifier>, List<FlowGraphGroup>>();
        /// <summary>
        /// Groups keyed by operation index. The stored list is the same instance held in the pair
        /// cache, so callers receive a shared list.
        /// </summary>
        private readonly Dictionary<int, List<FlowGraphGroup>> _groupByOperationIndexCache = new Dictionary<int, List<FlowGraphGroup>>();

        internal FlowGraphAnalyzer([NotNull] FlowGraph flowGraph)
        {
            _flowGraph = new FlowGraphProxy(flowGraph);
            // Real vertices are grouped by operation and handled in ascending operation order.
            // Non-real vertices get no slot, so lookups for them return null or empty.
            _flowGraph.Vertices.Where(n => n.RealNode).GroupBy(v => v.OperatorIndex).OrderBy(g => g.Key).ForEach(group => MapByOperationIndex(@group.Key, group));
        }

        public FlowGraphAnalyzer([NotNull] FlowGraphProxy flowGraphProxy)
        {
            _flowGraph = flowGraphProxy;
            _flowGraph.Vertices.Where(n => n.RealNode).GroupBy(v => v.OperatorIndex).OrderBy(g => g.Key).ForEach(group => MapByOperationIndex(@group.Key, group));
        }

        private void MapByOperationIndex(int operationIndex, IEnumerable<FlowNode> nodesByOperationIndex)
        {
            // Splits one operation's nodes by lambda, in ascending lambda order, so each lambda
            // numbers its own slots from 0.
            nodesByOperationIndex.GroupBy(v => v.LambdaIndex).OrderBy(g => g.Key).ForEach(@group => MapByOperationIndexAndLambda(operationIndex, @group.Key, @group));
        }

        private void MapByOperationIndexAndLambda(int operationIndex, int lambdaIndex, IEnumerable<FlowNode> nodesByOperationIndexAndLambda)
        {
            // Within one operation and lambda, nodes are sorted by Index and numbered from 0.
            // Index values 7, 3 and 9 become slot 0 for 3, slot 1 for 7 and slot 2 for 9.
            foreach (var indexInOperation in nodesByOperationIndexAndLambda.OrderBy(n => n.Index).Select((n, index) => new { InOperationIndex = index, Node = n }))
            {
                var flowNodeSlot = CreateSlot(operationIndex, lambdaIndex, indexInOperation.InOperationIndex);
                // Dictionary.Add throws if the same slot or node is added twice, so each real node
                // must appear once in the vertex list.
                _mapOperatorAndIndexToNode.Add(flowNodeSlot, indexInOperation.Node);
                _mapNodeToOperatorAndIndex.Add(indexInOperation.Node, flowNodeSlot);
            }
        }

        public NodeIdentifier GetFirstConsumedNodeIdentifier(int operationIndex)
        {
            var consumedIdentifier = Graph.GetConsumedIdentifier(operationIndex);
            // Scans RealVertices directly rather than the slot map, and the node with the lowest
            // Index in the consumed lambda wins.
            var firstConsumedNode = Graph.RealVertices.Where(v => v.OperatorIndex == consumedIdentifier.OperationIndex &&
                                                              v.LambdaIndex == consumedIdentifier.LambdaIndex).OrderBy(v => v.Index).FirstOrDefault();
            // A consumed lambda with no real node yields null rather than an identifier.
            if (firstConsumedNode == null)
            {
                return null;
            }
            // TryGetValue leaves the identifier null if the node was not mapped at construction.
            _mapNodeToOperatorAndIndex.TryGetValue(firstConsumedNode, out NodeIdentifier firstConsumedNodeIdentifier);
            return firstConsumedNodeIdentifier;
        }

        public NodeIdentifier GetFirstProducedNodeIdentifier(int operationIndex)
        {
            var producedIdentifier = Graph.GetProducedIdentifier(operationIndex);
            // Same pattern as the consumed side: the lowest Index among real nodes in the produced
            // lambda.
            var firstProducedNode = Graph.RealVertices.Where(v => v.OperatorIndex == producedIdentifier.OperationIndex &&
                                                              v.LambdaIndex == producedIdentifier.LambdaIndex).OrderBy(v => v.Index).FirstOrDefault();
            if (firstProducedNode == null)
            {
                return null;
            }
            _mapNodeToOperatorAndIndex.TryGetValue(firstProducedNode, out NodeIdentifier firstProducedNodeIdentifier);
            return firstProducedNodeIdentifier;
        }

        public FlowNode GetFlowNodeByNodeIdentifier(NodeIdentifier nodeIdentifier)
        {
            // An unknown identifier returns null instead of throwing.
            return _mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var rs) ? rs : null;
        }

        public NodeIdentifier GetConsumedNodeIdentifier(int operationIndex, int consumedNodeIndex)
        {
            var consumedIdentifier = _flowGraph.GetConsumedIdentifier(operationIndex);
            // consumedNodeIndex is a slot position, not a FlowNode.Index. For example, 1 picks the
            // node with the second-lowest Index in the consumed lambda.
            var nodeIdentifier = new NodeIdentifier(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, consumedNodeIndex);
            // The identifier is returned only when that slot exists; otherwise the result is null.
            return _mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier) ? nodeIdentifier : null;
        }

        public NodeIdentifier GetLambdaNodeIdentifier(int operationIndex, int lambdaIndex, int lambdaNodeIndex)
        {
            // Same slot check as above, over the lambda identifier the proxy reports for this
            // operation and lambda.
            var lambdaIdentifier = _flowGraph.GetLambdaIdentifier(operationIndex, lambdaIndex);
            var nodeIdentifier = new NodeIdentifier(lambdaIdentifier.OperationIndex, lambdaIdentifier.LambdaIndex, lambdaNodeIndex);
            return _mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier) ? nodeIdentifier : null;
        }

        public NodeIdentifier GetProducedNodeIdentifier(int operationIndex, int producedNodeIndex)
        {
            var producedIdentifier = _flowGraph.GetProducedIdentifier(operationIndex);
            var nodeIdentifier = new NodeIdentifier(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, producedNodeIndex);
            // Returns null when the produced lambda has no slot at that position.
            return _mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier) ? nodeIdentifier : null;
        }

        public int[] GetSourceIndexes(NodeIdentifier nodeIdentifier)
        {
            // An unknown identifier gives an empty array rather than an exception.
            if (_mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out _))
            {
                // Each parent is looked up with the indexer, which throws if a parent has no slot.
                // Only the position is kept, so the parent's operation and lambda are dropped.
                return GetRealSourceFlowNodes(nodeIdentifier).Select(n => _mapNodeToOperatorAndIndex[n].IndexInOperatorLambda).ToArray();
            }
            return new int[0];
        }

        public IEnumerable<FlowNode> GetRealSourceFlowNodes(NodeIdentifier nodeIdentifier)
        {
            if (_mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var flowNode))
            {
                return Graph.GetRealParents(flowNode);
            }
            return Enumerable.Empty<FlowNode>();
        }

        public int[] GetTargetsIndexes(NodeIdentifier nodeIdentifier)
        {
            // No containment check is needed here, because GetRealTargetFlowNodes already yields
            // nothing for an unknown identifier, giving an empty array.
            return GetRealTargetFlowNodes(nodeIdentifier).Select(n => _mapNodeToOperatorAndIndex[n].IndexInOperatorLambda).ToArray();
        }

        public IEnumerable<FlowNode> GetRealTargetFlowNodes(NodeIdentifier nodeIdentifier)
        {
            if (_mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var flowNode))
            {
                return Graph.GetRealChildren(flowNode);
            }
            return Enumerable.Empty<FlowNode>();
        }

        public OperationBehavior GetOperatorRepresentation(int operationIndex)
        {
            return _flowGraph.GetOperatorBehavior(operationIndex);
        }

        private NodeIdentifier CreateSlot(int operatorIndex, int lambdaIndex, int index)
        {
            return new NodeIdentifier(operatorIndex, lambdaIndex, index);
        }

        public IEnumerable<FlowGraphGroup> GetAllGroups(int operationIndex)
        {
            // The first call per operation resolves its consumed and produced lambdas and builds
            // the groups. Later calls return the same list.
            if (_groupByOperationIndexCache.TryGetValue(operationIndex, out var rs) == false)
            {
                var consumedIdentifier = Graph.GetConsumedIdentifier(operationIndex);
                var producedIdentifier = Graph.GetProducedIdentifier(operationIndex);
                rs = GetAllGroupsFromConsumedToProduced(consumedIdentifier, producedIdentifier);
                // Add follows a failed TryGetValue, so the key cannot already be present.
                _groupByOperationIndexCache.Add(operationIndex, rs);

            }
            return rs;
        }

        private List<FlowGraphGroup> GetAllGroupsFromConsumedToProduced(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            // Two operations that resolve to the same consumed and produced lambdas reuse one
            // computed list.
            var key = Tuple.Create(consumedIdentifier, producedIdentifier);
            List<FlowGraphGroup> groups = null;
            if (_calculatedGroupsCache.TryGetValue(key, out groups) == false)
            {
                // The connection-type shortcut is tried first. A null result means the type has no
                // fixed pattern, and the general edge walk is used instead.
                groups = CalculateFlowGraphGroupUsingOperationRelationType(consumedIdentifier, producedIdentifier);
                if (groups == null)
                {
                    groups = CalculateFlowGraphGroupUsingAllGroupsFinder(consumedIdentifier, producedIdentifier);
                }
                if (groups != null)
                {
                    _calculatedGroupsCache.Add(key, groups);
                }
            }
            return groups;
        }

        /// <summary>
        /// Builds groups from the real edges whose target lies in the produced identifier's
        /// operation. How those edges are grouped depends on that operator's connection type.
        /// </summary>
        private List<FlowGraphGroup> CalculateFlowGraphGroupUsingOperationRelationType(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            var operatorIndex = producedIdentifier.OperationIndex;
            var operatorRepresentation = Graph.GetOperatorBehavior(operatorIndex);
            // Independent operators yield an empty list, which is cached like any other result and
            // means no groups.
            if (operatorRepresentation.OperationConnection == OperationConnectionType.Independent)
            {
                return new List<FlowGraphGroup>();
            }
            // For these types every edge is its own group. Edges a→x, b→x and c→y give three
            // single-edge groups.
            if (operatorRepresentation.OperationConnection == OperationConnectionType.LeftToRightItemToItem ||
                    operatorRepresentation.OperationConnection == OperationConnectionType.LeftToRightItemToCollection ||
                    operatorRepresentation.OperationConnection == OperationConnectionType.LeftToRightUngrouped)
            {
                return Graph.RealEdges.Where(e => e.Target.OperatorIndex == operatorIndex).Select(e =>
                {
                    // The indexer throws if either end of the edge has no slot.
                    var sourceNodeIdentifier = _mapNodeToOperatorAndIndex[e.Source];
                    var targetNodeIdentifier = _mapNodeToOperatorAndIndex[e.Target];
                    return new FlowGraphGroup() { { sourceNodeIdentifier, targetNodeIdentifier, e } };
                }).ToList();
            }
            if (operatorRepresentation.OperationConnection == OperationConnectionType.LeftToRightCollectionToItem)
            {
                // Edges sharing a source form one group. Edges a→x, a→y and b→z give {a→x, a→y}
                // and {b→z}.
                return Graph.RealEdges.Where(e => e.Target.OperatorIndex == operatorIndex).GroupBy(e => e.Source).Select(g =>
                {
                    var groups = new FlowGraphGroup();
                    foreach (var flowEdge in g)
                    {
                        var sourceNodeIdentifier = _mapNodeToOperatorAndIndex[flowEdge.Source];
                        var targetNodeIdentifier = _mapNodeToOperatorAndIndex[flowEdge.Target];
                        groups.Add(sourceNodeIdentifier, targetNodeIdentifier, flowEdge);
                    }
                    return groups;
                }).ToList();
            }
            if (operatorRepresentation.OperationConnection == OperationConnectionType.LeftToRightItemToGroup)
            {
                // Edges sharing a target form one group. Edges a→x, b→x and c→y give {a→x, b→x}
                // and {c→y}.
                return Graph.RealEdges.Where(e => e.Target.OperatorIndex == operatorIndex).GroupBy(e => e.Target).Select(g =>
                {
                    var groups = new FlowGraphGroup();
                    foreach (var flowEdge in g)
                    {
                        var sourceNodeIdentifier = _mapNodeToOperatorAndIndex[flowEdge.Source];
                        var targetNodeIdentifier = _mapNodeToOperatorAndIndex[flowEdge.Target];
                        groups.Add(sourceNodeIdentifier, targetNodeIdentifier, flowEdge);
                    }
                    return groups;
                }).ToList();
            }
            // Any other connection type has no shortcut, and null sends the caller to
            // AllGroupsFinder.
            return null;
        }

        private List<FlowGraphGroup> CalculateFlowGraphGroupUsingAllGroupsFinder(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            // A fresh finder is built on each call because its GetAllGroups consumes the finder's
            // edge list.
            var allGroupsFinder = new AllGroupsFinder(consumedIdentifier, producedIdentifier, Graph, _mapNodeToOperatorAndIndex);
            return allGroupsFinder.GetAllGroups();
        }

        public NodeIdentifier GetOperationFirstSourceIdentifier(NodeIdentifier producedNodeIdentifier)
        {
            var consumedIdentifier = Graph.GetConsumedIdentifier(producedNodeIdentifier.OperatorIndex);
            // Takes the positions GetConsumedIndexes returns for the produced node's operation and
            // slot, then keeps the lowest as a slot in the consumed lambda.
            var consumedIndexes = this.GetConsumedIndexes(producedNodeIdentifier.OperatorIndex, producedNodeIdentifier.IndexInOperatorLambda);
            if (consumedIndexes.Length == 0)
            {
                return null;
            }
            // The length check above guarantees at least one value, so this picks the minimum:
            // indexes 4, 1 and 3 give 1.
            var operationSourceIndex = consumedIndexes.OrderBy(i => i).FirstOrDefault();
            return new NodeIdentifier(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, operationSourceIndex);
        }

        public NodeIdentifier GetOperationFirstDestinationIdentifier(NodeIdentifier consumedNodeIdentifier)
        {
            var producedIdentifier = Graph.GetProducedIdentifier(consumedNodeIdentifier.OperatorIndex+1);
            // Mirrors the method above toward the produced side, returning null when
            // GetProducedIndexes yields nothing.
            var producedIndexes = this.GetProducedIndexes(consumedNodeIdentifier.OperatorIndex, consumedNodeIdentifier.IndexInOperatorLambda);
            if (producedIndexes.Length == 0)
            {
                return null;
            }
            // Picks the smallest produced position, the same way the consumed side does.
            var operationTargetIndex = producedIndexes.OrderBy(i => i).FirstOrDefault();
            return new NodeIdentifier(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, operationTargetIndex);
        }

        /// <summary>
        /// Splits the real edges between two lambda identifiers into connected groups. Each
        /// instance is single-use because GetAllGroups removes edges as it walks them.
        /// </summary>
        private class AllGroupsFinder
        {
            /// <summary>
            /// Edges not yet placed in a group; GetAllGroups loops until this list is empty.
            /// </summary>
            private readonly List<FlowEdge> _realEdgesCollection;
            private readonly List<FlowGraphGroup> _groupCollections;
            private readonly Dictionary<FlowNode, NodeIdentifier> _realEdgeMapNodeToOperatorAndIndex = new Dictionary<FlowNode, NodeIdentifier>();
            /// <summary>
            /// Outgoing edges per source node, plus incoming edges per target node below.
            /// RemoveEdge keeps both maps in step with the list.
            /// </summary>
            private readonly Dictionary<FlowNode, HashSet<FlowEdge>> _realSourceNodeToEdge = new Dictionary<FlowNode, HashSet<FlowEdge>>();
            private readonly Dictionary<FlowNode, HashSet<FlowEdge>> _realTargetNodeToEdge = new Dictionary<FlowNode, HashSet<FlowEdge>>();

            public AllGroupsFinder(LambdaIdentifier fromIdentifier, LambdaIdentifier toIdentifier, FlowGraphProxy flowGraph, Dictionary<FlowNode, NodeIdentifier> mapNodeToOperatorAndIndex)
            {
                _groupCollections = new List<FlowGraphGroup>();
                // The predicate also fills the adjacency maps as a side effect. This runs exactly
                // once, because ToList enumerates immediately.
                _realEdgesCollection = flowGraph.RealEdges.Where(e =>
                {
                    // The indexer throws if an edge end is not a mapped real node.
                    var sourceNodeIdentifier = mapNodeToOperatorAndIndex[e.Source];
                    // Edges are kept when their source is at or after fromIdentifier and their
                    // target at or before toIdentifier, compared by operation and then lambda.
                    // With from (2,0) and to (3,1), a source at (2,1) with a target at (3,0)
                    // stays, while a source at (1,5) or a target at (3,2) is dropped.
                    if (sourceNodeIdentifier.OperatorIndex < fromIdentifier.OperationIndex)
                    {
                        return false;
                    }
                    if (sourceNodeIdentifier.OperatorIndex == fromIdentifier.OperationIndex && sourceNodeIdentifier.LambdaIndex < fromIdentifier.LambdaIndex)
                    {
                        return false;
                    }
                    var targetNodeIdentifier = mapNodeToOperatorAndIndex[e.Target];
                    if (targetNodeIdentifier.OperatorIndex > toIdentifier.OperationIndex)
                    {
                        return false;
                    }
                    if (targetNodeIdentifier.OperatorIndex == toIdentifier.OperationIndex && targetNodeIdentifier.LambdaIndex > toIdentifier.LambdaIndex)
                    {
                        return false;
                    }
                    InitializedCollection(e, sourceNodeIdentifier, targetNodeIdentifier);
                    return true;
                }).ToList();
            }
            private void InitializedCollection(FlowEdge flowEdge, NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier)
            {
                // A node can be an end of many edges, but only its first identifier is stored.
                if (!_realEdgeMapNodeToOperatorAndIndex.ContainsKey(flowEdge.Source))
                {
                    _realEdgeMapNodeToOperatorAndIndex.Add(flowEdge.Source, sourceNodeIdentifier);
                }
                if (!_realEdgeMapNodeToOperatorAndIndex.ContainsKey(flowEdge.Target))
                {
                    _realEdgeMapNodeToOperatorAndIndex.Add(flowEdge.Target, targetNodeIdentifier);
                }
                HashSet<FlowEdge> edgesBySource = null;
                if (!_realSourceNodeToEdge.TryGetValue(flowEdge.Source, out edgesBySource))
                {
                    edgesBySource = new HashSet<FlowEdge>();
                    _realSourceNodeToEdge.Add(flowEdge.Source, edgesBySource);
                }
                edgesBySource.Add(flowEdge);
                HashSet<FlowEdge> edgesByTarget = null;
                if (!_realTargetNodeToEdge.TryGetValue(flowEdge.Target, out edgesByTarget))
                {
                    edgesByTarget = new HashSet<FlowEdge>();
                    _realTargetNodeToEdge.Add(flowEdge.Target, edgesByTarget);
                }
                edgesByTarget.Add(flowEdge);
            }
            public List<FlowGraphGroup> GetAllGroups()
            {
                // Each pass seeds from the first remaining edge and collects every edge reachable
                // through shared nodes in either direction, so each group is one weakly connected
                // set of the kept edges. The seed edge is always removed, because its source's
                // outgoing set holds it, so the loop ends.
                while (0 < _realEdgesCollection.Count)
                {
                    var edgesInGroup = new HashSet<FlowEdge>();
                    var nodesInGroup = new Stack<FlowNode>();
                    var flowEdge = _realEdgesCollection[0];
                    nodesInGroup.Push(flowEdge.Source);
                    AddConnectedEdges(edgesInGroup, nodesInGroup);
                    var groups = new FlowGraphGroup();
                    // Edges are added in HashSet enumeration order, which is not tied to graph
                    // order.
                    foreach (var flowEdgeItem in edgesInGroup)
                    {
                        groups.Add(_realEdgeMapNodeToOperatorAndIndex[flowEdgeItem.Source], _realEdgeMapNodeToOperatorAndIndex[flowEdgeItem.Target], flowEdgeItem);
                    }
                    _groupCollections.Add(groups);
                }
                // A second call finds no edges left and returns the same list unchanged.
                return _groupCollections;
            }

            /// <summary>
            /// Depth-first walk in which the top of the stack is the current node. Each edge
            /// followed pushes its far end and recurses, and every call pops the node it peeked, so
            /// stack size matches recursion depth, which grows with the longest chain walked.
            /// </summary>
            private void AddConnectedEdges(HashSet<FlowEdge> edgesInGroup, Stack<FlowNode> nodesInGroup)
            {
                if (nodesInGroup.Count == 0)
                {
                    return;
                }
                var next = nodesInGroup.Peek();
                FlowEdge edge = null;
                // Outgoing edges are drained first, then incoming ones. Removing each edge before
                // recursing keeps the walk from taking it again, so cycles do not loop.
                while ((edge = GetNextEdgeByTargetNode(next)) != null)
                {
                    RemoveEdge(edge);
                    edgesInGroup.Add(edge);
                    nodesInGroup.Push(edge.Target);
                    AddConnectedEdges(edgesInGroup, nodesInGroup);
                }
                while ((edge = GetPreviousEdgeByTargetNode(next)) != null)
                {
                    RemoveEdge(edge);
                    edgesInGroup.Add(edge);
                    nodesInGroup.Push(edge.Source);
                    AddConnectedEdges(edgesInGroup, nodesInGroup);
                }
                nodesInGroup.Pop();
            }

            private void RemoveEdge(FlowEdge edge)
            {
                // List.Remove does a linear search over the remaining edges.
                _realEdgesCollection.Remove(edge);

                if (_realSourceNodeToEdge.TryGetValue(edge.Source, out var targetingNodeEdges))
                {
                    targetingNodeEdges.Remove(edge);
                    // Empty sets are dropped, so a failed TryGetValue means the node has no edges
                    // left.
                    if (targetingNodeEdges.Count == 0)
                    {
                        _realSourceNodeToEdge.Remove(edge.Source);
                    }
                }
                if (_realTargetNodeToEdge.TryGetValue(edge.Target, out var nodeTargetingEdges))
                {
                    nodeTargetingEdges.Remove(edge);
                    if (nodeTargetingEdges.Count == 0)
                    {
                        _realTargetNodeToEdge.Remove(edge.Target);
                    }
                }
            }

            /// <summary>
            /// Returns any outgoing edge still left at sourceNode, or null. The HashSet gives no
            /// particular order.
            /// </summary>
            private FlowEdge GetNextEdgeByTargetNode(FlowNode sourceNode)
            {
                if (_realSourceNodeToEdge.TryGetValue(sourceNode, out var edges))
                {
                    var edge = edges.FirstOrDefault();
                    if (edge != null)
                    {
                        return edge;
                    }
                    else
                    {
                        _realSourceNodeToEdge.Remove(sourceNode);
                    }
                }
                return null;

            }

            private FlowEdge GetPreviousEdgeByTargetNode(FlowNode targetNode)
            {
                // Returns any incoming edge still left at targetNode, or null.
                if (_realTargetNodeToEdge.TryGetValue(targetNode, out var edges))
                {
                    var edge = edges.FirstOrDefault();
                    if (edge != null)
                    {
                        return edge;
                    }
                    else
                    {
                        _realSourceNodeToEdge.Remove(targetNode);
                    }
                }
                return null;

            }
        }
    }
}

/*
 * Builds a default path of edges through a node by always taking the first edge the graph reports
 * in each direction. The walk goes upstream through first incoming edges until none is left, then
 * downstream through first outgoing edges. The two parts are joined into one sequence ordered from
 * the furthest source to the furthest target.
 */
using DebuggerShared.Visualizer.FluentAnalysis;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer
{
    public static class FlowGraphAnalyzerSearchExtensions
    {
        public static IEnumerable<FlowEdge> GetDefaultEdgePathByNodeIdentifier(this FlowGraphAnalyzer graphAnalyzer, NodeIdentifier nodeIdentifier)
        {
            var sourcePathNodes = new Stack<FlowEdge>();
            var currentNode = graphAnalyzer.GetFlowNodeByNodeIdentifier(nodeIdentifier);
            for (var currentEdgeToSourceNode = GetFirstEdgeByTargetOrderedAndIndex(graphAnalyzer, currentNode);
                currentEdgeToSourceNode != null;
                currentEdgeToSourceNode = GetFirstEdgeByTargetOrderedAndIndex(graphAnalyzer, currentEdgeToSourceNode.Source))
            {
                // Pushing onto a stack makes the upstream edges enumerate furthest-first, so the
                // joined path reads in flow order.
                sourcePathNodes.Push(currentEdgeToSourceNode);
            }

            var targetPathNodes = new Queue<FlowEdge>();
            for (var currentEdgeToTargetNode = GetFirstEdgeBySourceOrderedAndIndex(graphAnalyzer, currentNode);
                currentEdgeToTargetNode != null;
                currentEdgeToTargetNode = GetFirstEdgeBySourceOrderedAndIndex(graphAnalyzer, currentEdgeToTargetNode.Target))
            {
                targetPathNodes.Enqueue(currentEdgeToTargetNode);
            }

            // Union drops edges that compare equal, so each edge appears once in the result.
            return sourcePathNodes.Union(targetPathNodes);
        }

        private static FlowEdge GetFirstEdgeBySourceOrderedAndIndex(
                    this FlowGraphAnalyzer graphAnalyzer, FlowNode sourceNode)
        {
            var result = graphAnalyzer.Graph.GetFirstEdgeBySourceNode(sourceNode);
            return result;
        }

        private static FlowEdge GetFirstEdgeByTargetOrderedAndIndex(
            this FlowGraphAnalyzer graphAnalyzer, FlowNode targetNode)
        {
            var result = graphAnalyzer.Graph.GetFirstEdgeByTargetNode(targetNode);
            return result;
        }
    }
}

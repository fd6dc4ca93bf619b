/*
 * Holds one flow edge together with the identifiers of its source and target nodes, all set once
 * in the constructor and read-only afterwards.
 */
using DebuggerShared.Visualizer.FluentAnalysis;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer
{
    public class FlowGraphItem
    {
        public FlowGraphItem(NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier, FlowEdge edge)
        {
            SourceNodeIdentifier = sourceNodeIdentifier;
            TargetNodeIdentifier = targetNodeIdentifier;
            Edge = edge;
        }

        public NodeIdentifier SourceNodeIdentifier { get; }
        public NodeIdentifier TargetNodeIdentifier { get; }
        public FlowEdge Edge { get; }
    }
}

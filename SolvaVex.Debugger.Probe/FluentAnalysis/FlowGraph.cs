using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The flow of a query's items through its operators, recorded inside the debugged program while the rewritten query
    /// runs. The extension reads its shape back from the file <see cref="SerializeToFile"/> writes (FlowGraphProxy), and
    /// asks for the items themselves by node, edge or column, as they stay in the debugged program.
    /// </summary>
    public class FlowGraph
    {
        public const int FileFormatVersion = 1;

        private readonly List<FlowNode> _vertices = new List<FlowNode>();
        private readonly List<FlowEdge> _edges = new List<FlowEdge>();
        private readonly List<object> _payloads = new List<object>();
        private readonly Dictionary<int, OperationBehavior> _behaviors = new Dictionary<int, OperationBehavior>();

        public FlowGraph()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; }
        public IList<FlowNode> Vertices => _vertices;
        public IList<FlowEdge> Edges => _edges;
        public IEnumerable<OperationBehavior> Behaviors => _behaviors.Values;

        /// <summary>What the query returned (its enumerated items for a lazy query).</summary>
        public object Result { get; set; }

        /// <summary>The exception that ended the query, if one did.</summary>
        public Exception Exception { get; set; }

        public FlowNode AddNode(int operatorIndex, int lambdaIndex, object payload, bool realNode = true)
        {
            var node = new FlowNode(_vertices.Count, operatorIndex, lambdaIndex, realNode);
            _vertices.Add(node);
            _payloads.Add(payload);
            return node;
        }

        public FlowEdge AddEdge(FlowNode source, FlowNode target)
        {
            if (source == null || target == null)
            {
                return null;
            }
            var edge = new FlowEdge(_edges.Count, source, target);
            _edges.Add(edge);
            return edge;
        }

        public OperationBehavior GetOperatorBehavior(int operationIndex)
        {
            return _behaviors.TryGetValue(operationIndex, out var behavior) ? behavior : null;
        }

        public void SetOperatorBehavior(OperationBehavior behavior)
        {
            _behaviors[behavior.OperationIndex] = behavior;
        }

        public object GetPayload(FlowNode node) => _payloads[node.Index];

        public object[] GetPayloadsByOperationAndLambdaIndex(int operationIndex, int lambdaIndex)
        {
            return NodesOf(operationIndex, lambdaIndex).Select(GetPayload).ToArray();
        }

        /// <summary>The items that left the column (operation, lambda), in the order of the nodes they left.</summary>
        public object[] GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(int operationIndex, int lambdaIndex)
        {
            return EdgesFrom(operationIndex, lambdaIndex).OrderBy(e => e.Source.Index).ThenBy(e => e.Index)
                .Select(e => GetPayload(e.Target)).ToArray();
        }

        /// <summary>The items that left the column (operation, lambda), in the order of the nodes they reached.</summary>
        public object[] GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(int operationIndex, int lambdaIndex)
        {
            return EdgesFrom(operationIndex, lambdaIndex).OrderBy(e => e.Target.Index).ThenBy(e => e.Index)
                .Select(e => GetPayload(e.Target)).ToArray();
        }

        public object[] GetPayloadsResultsByEdgeIndexes(params int[] edgeIndexes)
        {
            return edgeIndexes.Select(i => GetPayload(_edges[i].Target)).ToArray();
        }

        public object[] GetPayloadsResultsByNodeIndexes(params int[] nodeIndexes)
        {
            return nodeIndexes.Select(i => _payloads[i]).ToArray();
        }

        /// <summary>
        /// Writes the graph's shape (nodes, edges and operators, not the items) to a file and returns its path.
        /// </summary>
        public string SerializeToFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "SolvaVex");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "FlowGraph_" + Id.ToString("N") + ".bin");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(FileFormatVersion);
                writer.Write(Id.ToByteArray());
                writer.Write(_vertices.Count);
                foreach (var node in _vertices)
                {
                    writer.Write(node.OperatorIndex);
                    writer.Write(node.LambdaIndex);
                    writer.Write(node.RealNode);
                }
                writer.Write(_edges.Count);
                foreach (var edge in _edges)
                {
                    writer.Write(edge.Source.Index);
                    writer.Write(edge.Target.Index);
                }
                writer.Write(_behaviors.Count);
                foreach (var behavior in _behaviors.Values.OrderBy(b => b.OperationIndex))
                {
                    writer.Write(behavior.OperationIndex);
                    writer.Write(behavior.OperatorName ?? string.Empty);
                    writer.Write((int)behavior.Representation);
                    writer.Write((int)behavior.OperationConnection);
                    writer.Write(behavior.NumberOfLambdas);
                    writer.Write(behavior.ConsumedOperationIndex);
                    writer.Write(behavior.ExceptionThrown);
                    writer.Write(behavior.ExceptionNodeIndex);
                    writer.Write(behavior.ExceptionFullName ?? string.Empty);
                }
            }
            return path;
        }

        private IEnumerable<FlowNode> NodesOf(int operationIndex, int lambdaIndex)
        {
            return _vertices.Where(v => v.RealNode && v.OperatorIndex == operationIndex && v.LambdaIndex == lambdaIndex);
        }

        private IEnumerable<FlowEdge> EdgesFrom(int operationIndex, int lambdaIndex)
        {
            return _edges.Where(e => e.Target.RealNode && e.Source.OperatorIndex == operationIndex && e.Source.LambdaIndex == lambdaIndex);
        }
    }
}

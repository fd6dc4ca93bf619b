using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The extension's copy of a query's flow graph (its nodes, edges and operators, without the items, which stay in the
    /// debugged program): read from the file the probe's <see cref="FlowGraph.SerializeToFile"/> wrote, or taken from a
    /// graph of this process. Operator i consumed the items its source operator produced; its lambda j's nodes are the
    /// column (i, j), and what it produced is the column (i, number of lambdas).
    /// </summary>
    public class FlowGraphProxy
    {
        private readonly List<FlowNode> _vertices;
        private readonly List<FlowEdge> _edges;
        private readonly Dictionary<int, OperationBehavior> _behaviors;
        private readonly ILookup<FlowNode, FlowEdge> _realEdgesBySource;
        private readonly ILookup<FlowNode, FlowEdge> _realEdgesByTarget;

        public FlowGraphProxy() : this(Guid.Empty, new List<FlowNode>(), new List<FlowEdge>(), new List<OperationBehavior>())
        {
        }

        public FlowGraphProxy(FlowGraph flowGraph) : this(flowGraph.Id, flowGraph.Vertices, flowGraph.Edges, flowGraph.Behaviors)
        {
        }

        private FlowGraphProxy(Guid id, IEnumerable<FlowNode> vertices, IEnumerable<FlowEdge> edges, IEnumerable<OperationBehavior> behaviors)
        {
            Id = id;
            _vertices = vertices.ToList();
            _edges = edges.ToList();
            _behaviors = behaviors.ToDictionary(b => b.OperationIndex);
            _realEdgesBySource = RealEdges.ToLookup(e => e.Source);
            _realEdgesByTarget = RealEdges.ToLookup(e => e.Target);
        }

        public Guid Id { get; }
        public IEnumerable<FlowNode> Vertices => _vertices;
        public IEnumerable<FlowNode> RealVertices => _vertices.Where(v => v.RealNode);
        public IEnumerable<FlowEdge> Edges => _edges;
        public IEnumerable<FlowEdge> RealEdges => _edges.Where(e => e.Source.RealNode && e.Target.RealNode);

        public static FlowGraphProxy DeserializeFromFile(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var version = reader.ReadInt32();
                if (version != FlowGraph.FileFormatVersion)
                {
                    throw new InvalidDataException($"Flow graph file {path} has format {version}, not {FlowGraph.FileFormatVersion}");
                }
                var id = new Guid(reader.ReadBytes(16));
                var vertices = new List<FlowNode>();
                for (int i = 0, count = reader.ReadInt32(); i < count; i++)
                {
                    vertices.Add(new FlowNode(i, reader.ReadInt32(), reader.ReadInt32(), reader.ReadBoolean()));
                }
                var edges = new List<FlowEdge>();
                for (int i = 0, count = reader.ReadInt32(); i < count; i++)
                {
                    edges.Add(new FlowEdge(i, vertices[reader.ReadInt32()], vertices[reader.ReadInt32()]));
                }
                var behaviors = new List<OperationBehavior>();
                for (int i = 0, count = reader.ReadInt32(); i < count; i++)
                {
                    behaviors.Add(new OperationBehavior
                    {
                        OperationIndex = reader.ReadInt32(),
                        OperatorName = reader.ReadString(),
                        Representation = (P_F_A.ExtensionRepresentationType)reader.ReadInt32(),
                        OperationConnection = (OperationConnectionType)reader.ReadInt32(),
                        NumberOfLambdas = reader.ReadInt32(),
                        ConsumedOperationIndex = reader.ReadInt32(),
                        ExceptionThrown = reader.ReadBoolean(),
                        ExceptionNodeIndex = reader.ReadInt32(),
                        ExceptionFullName = NullIfEmpty(reader.ReadString())
                    });
                }
                return new FlowGraphProxy(id, vertices, edges, behaviors);
            }
        }

        public OperationBehavior GetOperatorBehavior(int operationIndex)
        {
            return _behaviors.TryGetValue(operationIndex, out var behavior) ? behavior : null;
        }

        /// <summary>The column of what the operator consumed: its source operator's produced items (a source's own items).</summary>
        public LambdaIdentifier GetConsumedIdentifier(int operationIndex)
        {
            var behavior = GetOperatorBehavior(operationIndex);
            if (behavior == null || behavior.ConsumedOperationIndex < 0)
            {
                return GetProducedIdentifier(operationIndex);
            }
            return GetProducedIdentifier(behavior.ConsumedOperationIndex);
        }

        public LambdaIdentifier GetProducedIdentifier(int operationIndex)
        {
            var behavior = GetOperatorBehavior(operationIndex);
            return GetLambdaIdentifier(operationIndex, behavior?.NumberOfLambdas ?? 0);
        }

        public LambdaIdentifier GetLambdaIdentifier(int operationIndex, int lambdaIndex)
        {
            return new LambdaIdentifier { OperationIndex = operationIndex, LambdaIndex = lambdaIndex };
        }

        public int GetResultsCount(int operationIndex)
        {
            var produced = GetProducedIdentifier(operationIndex);
            return RealVertices.Count(v => v.OperatorIndex == produced.OperationIndex && v.LambdaIndex == produced.LambdaIndex);
        }

        public IEnumerable<FlowNode> GetRealParents(FlowNode node)
        {
            return _realEdgesByTarget[node].Select(e => e.Source);
        }

        public IEnumerable<FlowNode> GetRealChildren(FlowNode node)
        {
            return _realEdgesBySource[node].Select(e => e.Target);
        }

        public FlowEdge GetFirstEdgeBySourceNode(FlowNode sourceNode)
        {
            return _realEdgesBySource[sourceNode].OrderBy(e => e.Target.Index).FirstOrDefault();
        }

        public FlowEdge GetFirstEdgeByTargetNode(FlowNode targetNode)
        {
            return _realEdgesByTarget[targetNode].OrderBy(e => e.Source.Index).FirstOrDefault();
        }

        private static string NullIfEmpty(string value) => value.Length == 0 ? null : value;
    }
}

using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>The prediction of one loop of the method: its iterations, and the one the user is looking at.</summary>
    public class PredictLoopState
    {
        private readonly List<PredictIteration> _iterations = new List<PredictIteration>();

        public PredictLoopState(int partId, SyntaxNode node)
        {
            PartId = partId;
            Node = node;
            PartVisualizationTarget = new VisualizationTarget(node, new TextSpan(node.SpanStart, 0));
        }

        public int PartId { get; }

        public int NodeId => PartId;

        public SyntaxNode Node { get; }

        public VisualizationTarget PartVisualizationTarget { get; }

        public IReadOnlyList<PredictIteration> Iterations => _iterations;

        public int TotalIterationsOneBased => _iterations.Count;

        /// <summary>The total shown instead of the count when the prediction stopped before the loop ended ("12+").</summary>
        public string TotalIterationsOneBasedString { get; internal set; }

        public int CurrentIterationOneBased { get; internal set; }

        /// <summary>The node ids of the predicted loops this loop stands in, from the outermost down to this one.</summary>
        public IReadOnlyList<int> PathFromRootToCurrent { get; internal set; } = new int[0];

        public bool IsEnabled => _iterations.Count > 0;

        /// <summary>The values given to <paramref name="nodeId"/>, iteration by iteration (the last one of each).</summary>
        public IEnumerable<object> GetValuesOfNode(int nodeId)
        {
            return _iterations.Where(i => i.Values.ContainsKey(nodeId)).Select(i => i.Values[nodeId].Last());
        }

        internal PredictIteration StartIteration()
        {
            var iteration = new PredictIteration();
            _iterations.Add(iteration);
            if (CurrentIterationOneBased == 0)
            {
                CurrentIterationOneBased = 1;
            }
            return iteration;
        }
    }
}

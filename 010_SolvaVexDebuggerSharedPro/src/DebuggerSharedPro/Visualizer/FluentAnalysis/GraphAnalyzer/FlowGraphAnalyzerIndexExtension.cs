/*
 * Maps item indexes across one operator of a flow graph: GetProducedIndexes follows edges forward
 * from a consumed index to the produced indexes, and GetConsumedIndexes follows them backward. An
 * operator with several lambdas is crossed one lambda at a time. Each step turns every index into
 * the target or source indexes of that lambda's node and flattens the results, so one index can
 * fan out and duplicates are kept.
 */
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer
{
    public static class FlowGraphAnalyzerIndexExtensions
    {
        public static int[] GetProducedIndexes(this FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int consumedIndex)
        {
            var operationBehavior = flowGraphAnalyzer.Graph.GetOperatorBehavior(operationIndex);

            // The first lookup uses the last lambda, index NumberOfLambdas - 1, or lambda 0 when
            // the operator has none.
            var lambdasCounter = 0 < operationBehavior.NumberOfLambdas ? operationBehavior.NumberOfLambdas - 1 : 0;
            var nodeIdentifier = new NodeIdentifier(operationIndex, lambdasCounter, consumedIndex);

            var results = flowGraphAnalyzer.GetTargetsIndexes(nodeIdentifier);
            if (operationBehavior.NumberOfLambdas <= 1)
            {
                return results;
            }

            // Example: with 3 lambdas the first lookup used lambda 2, then these steps map the
            // results through lambdas 0 and 1; an empty result stays empty.
            for (var lambdaIndex = 0; lambdaIndex < operationBehavior.NumberOfLambdas - 1; lambdaIndex++)
            {
                results = GetTargetResultsByLambdaIndex(flowGraphAnalyzer, operationIndex, results, lambdaIndex);
            }

            return results;
        }

        private static int[] GetTargetResultsByLambdaIndex(FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int[] previousStepSource, int lambdaIndex)
        {
            return previousStepSource.SelectMany(index =>
            {
                var lambdaNodeIdentifier = flowGraphAnalyzer.GetLambdaNodeIdentifier(operationIndex, lambdaIndex, index);
                return flowGraphAnalyzer.GetTargetsIndexes(lambdaNodeIdentifier);
            }).ToArray();
        }

        public static int[] GetConsumedIndexes(this FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int producedIndex)
        {
            // Operator 0 has no operator before it, so the produced index is returned as its own
            // source.
            if (operationIndex == 0)
            {
                return new[] { producedIndex };
            }

            var nodeIdentifier = flowGraphAnalyzer.GetProducedNodeIdentifier(operationIndex, producedIndex);
            var results = flowGraphAnalyzer.GetSourceIndexes(nodeIdentifier);
            if (nodeIdentifier.LambdaIndex == 0)
            {
                return results;
            }

            // Walks from the lambda below the produced node's lambda down to 0; for example,
            // LambdaIndex 2 maps through lambda 1, then lambda 0.
            for (var labmdaIndex = nodeIdentifier.LambdaIndex - 1; 0 <= labmdaIndex; labmdaIndex--)
            {
                results = GetSourceResultsByLambdaIndex(flowGraphAnalyzer, operationIndex, results, labmdaIndex);
            }

            return results;
        }

        private static int[] GetSourceResultsByLambdaIndex(FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int[] destinationIndexes, int lambdaIndex)
        {
            return destinationIndexes.SelectMany(index => {
                var lambdaNodeIdentifier = flowGraphAnalyzer.GetLambdaNodeIdentifier(operationIndex, lambdaIndex, index);
                return flowGraphAnalyzer.GetSourceIndexes(lambdaNodeIdentifier);
            }).ToArray();
        }
    }
}

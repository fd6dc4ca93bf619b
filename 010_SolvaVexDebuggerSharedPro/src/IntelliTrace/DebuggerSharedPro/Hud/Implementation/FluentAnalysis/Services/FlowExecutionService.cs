/*
 * Fetches the runtime values behind a fluent-expression flow graph by having the debugger evaluate
 * calls on that graph inside the debuggee. Each query builds a C# expression that looks up the
 * existing graph by its Guid through P_F_A.EnumerableWrapperExtensions.GetExistingFlowGraph and
 * calls a payload method on it. The expression is evaluated with VsSDKExpressionEvaluator, and the
 * resulting DebugValue is cached in a FlowExecutionCachePerPart kept per graph Guid.
 * GetPartExecutionResult picks which payloads a part needs from its operator's representation
 * type, while GetResultsByEdges and GetResultsByNodes fetch values on demand for sets of indexes.
 * Evaluation errors become ApplicationException, and ClearCache drops every cached value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;
using SolvaVex.Infrastructure.DataValues;
using P_F_A;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    [Export]
    [Export(typeof(IFlowExecutionService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FlowExecutionService : IFlowExecutionService
    {
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// Used only to get the invocation expression of the selected part's graph-building node,
        /// which serves as a cache key for edge and node results.
        /// </summary>
        private readonly JittedCodeEvaluator _injector;
        /// <summary>
        /// Caches keyed by graph Guid; ClearCache swaps in a new dictionary instead of clearing the
        /// entries.
        /// </summary>
        private Dictionary<Guid, FlowExecutionCachePerPart> _cachePerPart = new Dictionary<Guid, FlowExecutionCachePerPart>();
        /// <summary>
        /// Guards only the create-and-add path in GetCacheForPart.
        /// </summary>
        private object _getCacheLock = new object();                

        [ImportingConstructor]
        public FlowExecutionService(IFluentPartState fluentPartState, JittedCodeEvaluator injector)
        {
            try
            {
                _fluentPartState = fluentPartState;
                _injector = injector;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Returns the cache for a graph and creates it on first use. The unlocked ContainsKey
        /// check serves the common hit case. A miss enters the lock and checks again with
        /// TryGetValue, so callers racing on a new Guid add only one cache.
        /// </summary>
        public FlowExecutionCachePerPart GetCacheForPart(Guid graphId)
        {
            if(_cachePerPart.ContainsKey(graphId))
            {
                return _cachePerPart[graphId];
            }
            lock (_getCacheLock)
            {
                if (!_cachePerPart.TryGetValue(graphId, out var result))
                {
                    result = new FlowExecutionCachePerPart();
                    _cachePerPart.Add(graphId, result);
                }
                return result;
            }
        }       

        /// <summary>
        /// Returns payloads in a fixed order: the consumed input first, then any edge or lambda
        /// payloads, then the produced output last. Source yields 1 value, TerminationOperator 2,
        /// Independent and Projection 3, and Countinuation 4. Any other type, including Unknown,
        /// yields an empty array.
        /// </summary>
        public DebugValue[] GetPartExecutionResult(FluentPart fluentPart)
        {
            var graph = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(fluentPart).Graph;           
            var consumedIdentifier = graph.GetConsumedIdentifier(fluentPart.OperationIndex);  
            // A missing operator behavior maps to Unknown, which matches none of the branches
            // below and ends in the empty array.
            var representationType = graph.GetOperatorBehavior(fluentPart.OperationIndex)?.Representation ?? ExtensionRepresentationType.Unknown;
            if (representationType == ExtensionRepresentationType.Source)
            {
                //A.Select(x => x)
                //producedIdentifier = { 0.0}                           

                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id)
                };
            }
            // The produced identifier is looked up only after the Source case, which needs just
            // the consumed payload.
            var producedIdentifier = graph.GetProducedIdentifier(fluentPart.OperationIndex);            
            //A.Last()
            //consumedIdentifier = { 0.0}
            //producedIdentifier = { 1.0}
            if (representationType == ExtensionRepresentationType.TerminationOperator)
            {
                // Both lookups pass the same graph Id, so their values land in the same per-graph
                // cache.
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetPayloadByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, graph.Id)
                };
            }

            //A.Zip(B, (x, y) => x + y)
            //consumedIdentifier = { 0.0}
            //producedIdentifier = { 2.0}
            if (representationType == ExtensionRepresentationType.Independent)
            {
                // Independent inserts the consumed edges, ordered by source index, between the
                // input and the output.
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetPayloadByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, graph.Id)
                };
            }     

            //A.Skip(4)
            //consumedIdentifier = { 1.0}
            //producedIdentifier = { 1.0}
            if (representationType == ExtensionRepresentationType.Countinuation)
            {
                // Countinuation returns the consumed edges twice, once ordered by source index and
                // once by target index, between the consumed and produced payloads.
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetPayloadByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, graph.Id)
                };
            }     

            //A.Select<X, Y>(i => i.Element)
            //representativeLambda = { 0.0}
            //producedIdentifier = { 1.0 }
            var representativeLambda = graph.GetLambdaIdentifier(fluentPart.OperationIndex, 0);
            // Projection inserts the payload of the operation's first lambda (lambda index 0)
            // between the input and the output.
            if (representationType == ExtensionRepresentationType.Projection)
            {
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, graph.Id),
                    GetPayloadByOperationAndLambdaIndex(representativeLambda.OperationIndex, representativeLambda.LambdaIndex, graph.Id),
                    GetPayloadByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, graph.Id)
                };
            }

            // Reached for Unknown and for any representation not handled above.
            return Array.Empty<DebugValue>();
        }

        /// <summary>
        /// Checks the cache first. On a miss it evaluates, for example,
        /// GetExistingFlowGraph(...).GetPayloadsByOperationAndLambdaIndex(1, 0) for operation 1 and
        /// lambda 0, and caches the result under the pair (1, 0).
        /// </summary>
        private DebugValue GetPayloadByOperationAndLambdaIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var cache = GetCacheForPart(graphId);

            var key = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            if (cache.PayloadsByOperationAndLambdaIndexCache.TryGetValue(key, out var result))
            {
                return result;
            }

            var expression = ParseGetExistingGraphMethod(graphId) +
                             $".GetPayloadsByOperationAndLambdaIndex({operationIndex}, {lambdaIndex})";
            // A new evaluator is created for each call, and the evaluation is bounded by its
            // shared timeout constant.
            var evaluationResult = new VsSDKExpressionEvaluator().EvaluateExpression(expression, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);

            var error = evaluationResult as InvalidDataValue;
            // Unlike the edge lookups, this one also throws when the debuggee threw an exception
            // during evaluation, not only on an invalid value; the message includes the StackTrace
            // member read from that result.
            if (evaluationResult is InvalidDataValue || evaluationResult.RepresentsThrownException)
            {
                var stackTrace = evaluationResult.GetMemberForComparison("StackTrace");
                throw new ApplicationException(
                    $"Cannot get LINQ GetPayloadsByOperationAndLambdaIndex for query index {operationIndex} lambda index {lambdaIndex} because an error has occured in the debugger: \r\n{error} \r\n" +
                    $"when evaluating: {expression}. \r\n{stackTrace}");
            }

            // Only a DebugValue result is cached; any other result leaves result as the failed
            // TryGetValue set it, and that value is returned without being cached.
            if (evaluationResult is DebugValue debugValue)
            {
                result = debugValue;
                cache.PayloadsByOperationAndLambdaIndexCache.Add(key, result);
            }

            return result;
        }

        /// <summary>
        /// Same cache-first pattern for edge payloads ordered by source index. They are stored in a
        /// separate cache dictionary under the same key type, so they never collide with plain
        /// payloads.
        /// </summary>
        private DebugValue GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var key = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            var cache = GetCacheForPart(graphId);

            if (cache.EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache.TryGetValue(key, out var result))
            {
                return result;
            }

            var expression = ParseGetExistingGraphMethod(graphId) +
                             $".GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex({operationIndex}, {lambdaIndex})";
            var evaluationResult = new VsSDKExpressionEvaluator().EvaluateExpression(expression, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);

            var error = evaluationResult as InvalidDataValue;
            // Only an InvalidDataValue counts as an error here; a result that represents a thrown
            // exception goes on to the DebugValue check.
            if (error != null)
            {
                var stackTrace = error.GetMemberForComparison("StackTrace");
                throw new ApplicationException($"Cannot get LINQ GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex for query index {operationIndex} lambda index {lambdaIndex} because an error has occured in the debugger: \r\n{error} \r\n" +
                    $"when evaluating: {expression}. \r\n{stackTrace}");
            }

            if (evaluationResult is DebugValue debugValue)
            {
                result = debugValue;
                cache.EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache.Add(key, result);
            }

            return result;
        }

        /// <summary>
        /// Target-ordered counterpart of the method above, with its own cache dictionary.
        /// </summary>
        private DebugValue GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var key = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            var cache = GetCacheForPart(graphId);
            if (cache.EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache.TryGetValue(key, out var result))
            {
                return result;
            }

            var expression = ParseGetExistingGraphMethod(graphId) +
                             $".GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex({operationIndex}, {lambdaIndex})";
            var evaluationResult = new VsSDKExpressionEvaluator().EvaluateExpression(expression, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);       

            var error = evaluationResult as InvalidDataValue;
            if (error != null)
            {
                var stackTrace = error.GetMemberForComparison("StackTrace");
                throw new ApplicationException($"Cannot get LINQ GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex for query index {operationIndex} lambda index {lambdaIndex} because an error has occured in the debugger: \r\n{error} \r\n" +
                    $"when evaluating: {expression}. \r\n{stackTrace}");
            }

            if (evaluationResult is DebugValue debugValue)
            {
                result = debugValue;
                cache.EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache.Add(key, result);
            }

            return result;
        }       

        /// <summary>
        /// Caches results at three levels: by graph Guid, then by the build-graph invocation
        /// expression, then by the formatted index list. For example, edges 2 and 7 give the key
        /// "2, 7" and the call GetPayloadsResultsByEdgeIndexes(2, 7). The invocation expression
        /// only keys the cache; the evaluated call still finds the graph by graphId.
        /// </summary>
        public DebugValue GetResultsByEdges(IEnumerable<FlowEdge> edges, Guid graphId)
        {
            var graph = GetBuildGraphNode();
            // Without an invocation expression for the selected part's build node there is nothing
            // to key on, so the caller gets null.
            if (graph == null)
            {
                return null;
            }

            var cache = GetCacheForPart(graphId);
            if (!cache.EdgesValueResults.TryGetValue(graph, out Dictionary<string, DebugValue> onDemandEnumeratedGraphEdgesPayloadSequence))
            {
                onDemandEnumeratedGraphEdgesPayloadSequence = new Dictionary<string, DebugValue>();
                cache.EdgesValueResults.Add(graph, onDemandEnumeratedGraphEdgesPayloadSequence);
            }

            // Index order is kept, so the same edges in another order form a different key and
            // trigger a separate evaluation.
            var edgesStr = FormatNodesAsString(edges.Select(e => e.Index));

            if (!onDemandEnumeratedGraphEdgesPayloadSequence.TryGetValue(edgesStr, out var result))
            {
                var expression = ParseGetExistingGraphMethod(graphId) + ".GetPayloadsResultsByEdgeIndexes(" + edgesStr + ")";
                var evaluationResult = new VsSDKExpressionEvaluator().EvaluateExpression(expression, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
                var error = evaluationResult as InvalidDataValue;
                if (error != null)
                {
                    var stackTrace = error.GetMemberForComparison("StackTrace");
                    throw new ApplicationException($"Cannot get LINQ results for edges because an error has occured in the debugger: \r\n{error} \r\n" +
                        $"when evaluating: {expression}. \r\n{stackTrace}");
                }

                if (evaluationResult is DebugValue debugValue)
                {
                    result = debugValue;
                    onDemandEnumeratedGraphEdgesPayloadSequence.Add(edgesStr, result);
                }
            }

            return result;
        }

        /// <summary>
        /// Node counterpart of GetResultsByEdges with the same keying; for example, nodes 0, 3 and
        /// 4 give the key "0, 3, 4" and the call GetPayloadsResultsByNodeIndexes(0, 3, 4).
        /// </summary>
        public DebugValue GetResultsByNodes(IEnumerable<FlowNode> nodes, Guid graphId)
        {
            var graph = GetBuildGraphNode();
            if (graph == null)
            {
                return null;
            }

            var cache = GetCacheForPart(graphId);
            if (!cache.NodesDebugValueResults.TryGetValue(graph, out Dictionary<string, DebugValue> onDemandEnumeratedGraphNodesPayloadSequence))
            {
                onDemandEnumeratedGraphNodesPayloadSequence = new Dictionary<string, DebugValue>();
                cache.NodesDebugValueResults.Add(graph, onDemandEnumeratedGraphNodesPayloadSequence);
            }

            var nodesStr = FormatNodesAsString(nodes.Select(e => e.Index));

            if (!onDemandEnumeratedGraphNodesPayloadSequence.TryGetValue(nodesStr, out var result))
            {
                var expression = ParseGetExistingGraphMethod(graphId) + ".GetPayloadsResultsByNodeIndexes(" + nodesStr + ")";
                var evaluationResult = new VsSDKExpressionEvaluator().EvaluateExpression(expression, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
                var error = evaluationResult as InvalidDataValue;
                if (error != null)
                {
                    var stackTrace = error.GetMemberForComparison("StackTrace");
                    throw new ApplicationException($"Cannot get LINQ results for nodes because an error has occured in the debugger: \r\n{error} \r\n" +
                        $"when evaluating: {expression}. \r\n{stackTrace}");
                }

                if (evaluationResult is DebugValue debugValue)
                {
                    result = debugValue;
                    onDemandEnumeratedGraphNodesPayloadSequence.Add(nodesStr, result);
                }
            }

            return result;
        }        

        /// <summary>
        /// Builds the debuggee-side expression that fetches an already built flow graph. The Guid
        /// is written in its default hyphenated form and rebuilt with new System.Guid(string)
        /// inside the evaluated code; the global:: prefix makes the name resolve from the root
        /// namespace.
        /// </summary>
        private string ParseGetExistingGraphMethod(Guid graphGuid)
        {
            return $"P_F_A.EnumerableWrapperExtensions.GetExistingFlowGraph(new global::System.Guid(\"{graphGuid}\"))";
        }

        /// <summary>
        /// Reads the currently selected part from the shared part state, so the key depends on
        /// which part is selected at call time, not on the graphId argument.
        /// </summary>
        private string GetBuildGraphNode()
        {
            var buildGraphNode = _fluentPartState.SelectedPart.BuildGraphNode;
            var result = _injector.GetOrCreateJittedCodeExpression(buildGraphNode);

            return result.InvocationExpression;
        }

        /// <summary>
        /// Joins indexes with ", " to form an argument list. For example, [3, 5, 8] gives "3, 5,
        /// 8", a single index gives just that number, and an empty sequence gives "", so the
        /// evaluated call has no arguments.
        /// </summary>
        private string FormatNodesAsString(IEnumerable<int> indexes)
        {
            var indexesArray = indexes.ToArray();
            if (indexesArray.Length == 0)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (var i = 0; i < indexesArray.Length - 1; i++)
            {
                sb.Append(indexesArray[i]);
                sb.Append(", ");
            }

            sb.Append(indexesArray.Last());
            return sb.ToString();
        }

        /// <summary>
        /// Replaces the whole map instead of clearing it, so a cache already handed out stays
        /// intact for any code still holding it, while later lookups start empty.
        /// </summary>
        public void ClearCache()
        {
            _cachePerPart = new Dictionary<Guid, FlowExecutionCachePerPart>();
        }       
    }    
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace P_F_A
{
    /// <summary>
    /// The calls FlowGraphSyntaxRewriter puts in place of a query's operators: each runs the operator and records in the
    /// current <see cref="FlowGraph"/> every item it consumed, passed to its lambda and produced. Operator i's lambda
    /// nodes are (i, 0, k), one per call of the lambda; what it produced is (i, number of lambdas, k), joined to the node
    /// it came from. An exception thrown in a lambda is recorded against its operator as a produced node that holds it.
    /// </summary>
    public static partial class EnumerableWrapperExtensions
    {
        private static readonly Dictionary<Guid, FlowGraph> _graphs = new Dictionary<Guid, FlowGraph>();

        [ThreadStatic]
        private static FlowGraph _currentGraph;

        /// <summary>Runs the rewritten query (enumerating a lazy result) and returns the flow it recorded.</summary>
        public static FlowGraph BuildGraph<T>(Func<T> query)
        {
            var graph = new FlowGraph();
            lock (_graphs)
            {
                _graphs[graph.Id] = graph;
            }
            var previousGraph = _currentGraph;
            _currentGraph = graph;
            try
            {
                object result = query();
                if (result is FlowSequence && result is IEnumerable lazyResult)
                {
                    result = lazyResult.Cast<object>().ToList();
                }
                graph.Result = result;
            }
            catch (Exception exception)
            {
                graph.Exception = exception;
            }
            finally
            {
                _currentGraph = previousGraph;
            }
            AddResultNode(graph);
            return graph;
        }

        /// <summary>Runs a rewritten query that ends in an operator returning nothing.</summary>
        public static FlowGraph BuildGraph(Action query)
        {
            return BuildGraph(() =>
            {
                query();
                return (object)null;
            });
        }

        public static FlowGraph GetExistingFlowGraph(Guid graphId)
        {
            lock (_graphs)
            {
                return _graphs.TryGetValue(graphId, out var graph) ? graph : null;
            }
        }

        internal static void ClearExistingFlowGraphs()
        {
            lock (_graphs)
            {
                _graphs.Clear();
            }
        }

        public static IEnumerable<T> WrapSource<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Source, OperationConnectionType.Independent, 0, null);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Source(graph, behavior, sequence, source));
        }

        public static IEnumerable<T> WrapWhere<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToItem, 1, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Where(graph, behavior, sequence, source, predicate));
        }

        public static IEnumerable<TResult> WrapSelect<T, TResult>(IEnumerable<T> source, Func<T, TResult> selector, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToItem, 1, source);
            return new FlowSequence<TResult>(metaData.OperatorIndex, sequence => Select(graph, behavior, sequence, source, selector));
        }

        public static IEnumerable<T> WrapOrderBy<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToItem, 1, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Order(graph, behavior, sequence, source, keySelector, false));
        }

        public static IEnumerable<T> WrapOrderByDescending<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToItem, 1, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Order(graph, behavior, sequence, source, keySelector, true));
        }

        public static IEnumerable<T> WrapTake<T>(IEnumerable<T> source, int count, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Countinuation, OperationConnectionType.LeftToRightItemToItem, 0, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Pass(graph, behavior, sequence, source, index => index < count, index => index + 1 >= count));
        }

        public static IEnumerable<T> WrapSkip<T>(IEnumerable<T> source, int count, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Countinuation, OperationConnectionType.LeftToRightItemToItem, 0, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Pass(graph, behavior, sequence, source, index => index >= count, index => false));
        }

        public static IEnumerable<T> WrapDistinct<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Countinuation, OperationConnectionType.LeftToRightItemToItem, 0, source);
            return new FlowSequence<T>(metaData.OperatorIndex, sequence => Distinct(graph, behavior, sequence, source));
        }

        public static List<T> WrapToList<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToItem, 0, source);
            var list = new List<T>();
            foreach (var consumed in Consume(source))
            {
                list.Add(consumed.Key);
                graph.AddEdge(consumed.Value, graph.AddNode(behavior.OperationIndex, 0, consumed.Key));
            }
            return list;
        }

        public static T[] WrapToArray<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            return WrapToList(source, metaData).ToArray();
        }

        public static int WrapCount<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToGroup, 0, source);
            var consumedNodes = Consume(source).Select(c => c.Value).ToList();
            var countNode = graph.AddNode(behavior.OperationIndex, 0, consumedNodes.Count);
            consumedNodes.ForEach(node => graph.AddEdge(node, countNode));
            return consumedNodes.Count;
        }

        public static bool WrapAny<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToGroup, 0, source);
            foreach (var consumed in Consume(source))
            {
                graph.AddEdge(consumed.Value, graph.AddNode(behavior.OperationIndex, 0, true));
                return true;
            }
            graph.AddNode(behavior.OperationIndex, 0, false);
            return false;
        }

        public static T WrapFirst<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToItem, 0, source);
            foreach (var consumed in Consume(source))
            {
                graph.AddEdge(consumed.Value, graph.AddNode(behavior.OperationIndex, 0, consumed.Key));
                return consumed.Key;
            }
            var exception = new InvalidOperationException("Sequence contains no elements");
            RecordException(graph, behavior, null, exception);
            throw exception;
        }

        public static IEnumerable<TResult> WrapSelectMany<T, TResult>(IEnumerable<T> source, Func<T, IEnumerable<TResult>> selector, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToCollection, 1, source);
            return new FlowSequence<TResult>(metaData.OperatorIndex, sequence => SelectMany(graph, behavior, sequence, source, selector));
        }

        public static IEnumerable<IGrouping<TKey, T>> WrapGroupBy<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Projection, OperationConnectionType.LeftToRightItemToGroup, 1, source);
            return new FlowSequence<IGrouping<TKey, T>>(metaData.OperatorIndex, sequence => GroupBy(graph, behavior, sequence, source, keySelector));
        }

        public static bool WrapAny<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            return FindMatches(source, predicate, metaData, matches => matches.Count == 0, (matched, evaluated) => matched, matched => matched.Count > 0);
        }

        public static bool WrapAll<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            return FindMatches(source, item => !predicate(item), metaData, failed => failed.Count == 0,
                (failed, evaluated) => failed.Count > 0 ? failed : evaluated, failed => failed.Count == 0);
        }

        public static int WrapCount<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            return FindMatches(source, predicate, metaData, matches => true, (matched, evaluated) => matched, matched => matched.Count);
        }

        public static T WrapFirst<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            return FindMatches(source, predicate, metaData, matches => matches.Count == 0, (matched, evaluated) => matched,
                matched => matched.Count > 0 ? matched[0].Key : throw new InvalidOperationException("Sequence contains no matching element"));
        }

        public static T WrapFirstOrDefault<T>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData)
        {
            return FindMatches(source, predicate, metaData, matches => matches.Count == 0, (matched, evaluated) => matched, matched => matched.Count > 0 ? matched[0].Key : default(T));
        }

        public static T WrapFirstOrDefault<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToItem, 0, source);
            foreach (var consumed in Consume(source))
            {
                graph.AddEdge(consumed.Value, graph.AddNode(behavior.OperationIndex, 0, consumed.Key));
                return consumed.Key;
            }
            graph.AddNode(behavior.OperationIndex, 0, default(T));
            return default(T);
        }

        public static T WrapLast<T>(IEnumerable<T> source, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToItem, 0, source);
            var last = default(KeyValuePair<T, FlowNode>?);
            foreach (var consumed in Consume(source))
            {
                last = consumed;
            }
            if (last == null)
            {
                var exception = new InvalidOperationException("Sequence contains no elements");
                RecordException(graph, behavior, null, exception);
                throw exception;
            }
            graph.AddEdge(last.Value.Value, graph.AddNode(behavior.OperationIndex, 0, last.Value.Key));
            return last.Value.Key;
        }

        /// <summary>
        /// A user's operator over the whole sequence: what it read (its lambda's column) and what it gave are recorded,
        /// but not which item gave which.
        /// </summary>
        public static IEnumerable<TResult> WrapCustomOperator<T, TResult>(IEnumerable<T> source, Func<IEnumerable<T>, IEnumerable<TResult>> customOperator, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.Independent, OperationConnectionType.Independent, 1, source);
            return new FlowSequence<TResult>(metaData.OperatorIndex, sequence => Custom(graph, behavior, sequence, source, customOperator));
        }

        /// <summary>A user's operator that gives one value: every item it read goes into it.</summary>
        public static TResult WrapCustomOperatorThatReturnOneItem<T, TResult>(IEnumerable<T> source, Func<IEnumerable<T>, TResult> customOperator, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToGroup, 0, source);
            var consumedNodes = new List<FlowNode>();
            var result = Invoke(graph, behavior, null, () => customOperator(Consume(source).Select(c =>
            {
                consumedNodes.Add(c.Value);
                return c.Key;
            })));
            var resultNode = graph.AddNode(behavior.OperationIndex, 0, result);
            consumedNodes.ForEach(node => graph.AddEdge(node, resultNode));
            return result;
        }

        /// <summary>A user's operator that returns nothing: each item it read is recorded as what it took.</summary>
        public static void WrapCustomOperatorWithAction<T>(IEnumerable<T> source, Action<IEnumerable<T>> customOperator, OperatorLambdaMetaData metaData)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.DestinationAction, OperationConnectionType.LeftToRightItemToItem, 0, source);
            Invoke(graph, behavior, null, () =>
            {
                customOperator(Consume(source).Select(c =>
                {
                    graph.AddEdge(c.Value, graph.AddNode(behavior.OperationIndex, 0, c.Key));
                    return c.Key;
                }));
                return true;
            });
        }

        private static FlowGraph CurrentGraph
        {
            get
            {
                var graph = _currentGraph;
                if (graph == null)
                {
                    throw new InvalidOperationException("A wrapped LINQ operator runs only inside " + nameof(BuildGraph));
                }
                return graph;
            }
        }

        private static OperationBehavior Begin(FlowGraph graph, OperatorLambdaMetaData metaData, ExtensionRepresentationType representation,
            OperationConnectionType connection, int numberOfLambdas, object source)
        {
            var behavior = new OperationBehavior
            {
                OperationIndex = metaData.OperatorIndex,
                OperatorName = metaData.OperatorName,
                Representation = representation,
                OperationConnection = connection,
                NumberOfLambdas = numberOfLambdas,
                ConsumedOperationIndex = (source as FlowSequence)?.OperatorIndex ?? -1
            };
            graph.SetOperatorBehavior(behavior);
            return behavior;
        }

        private static IEnumerable<KeyValuePair<T, FlowNode>> Consume<T>(IEnumerable<T> source)
        {
            var flowSource = source as FlowSequence;
            foreach (var item in source)
            {
                yield return new KeyValuePair<T, FlowNode>(item, flowSource?.CurrentNode);
            }
        }

        private static TResult Invoke<TResult>(FlowGraph graph, OperationBehavior behavior, FlowNode lambdaNode, Func<TResult> call)
        {
            try
            {
                return call();
            }
            catch (Exception exception)
            {
                RecordException(graph, behavior, lambdaNode, exception);
                throw;
            }
        }

        private static void RecordException(FlowGraph graph, OperationBehavior behavior, FlowNode lambdaNode, Exception exception)
        {
            if (graph.Behaviors.Any(b => b.ExceptionThrown))
            {
                // An exception ends the query: the operator that caught it first threw it, the others only pass it on.
                return;
            }
            var exceptionNode = graph.AddNode(behavior.OperationIndex, behavior.NumberOfLambdas, exception);
            graph.AddEdge(lambdaNode, exceptionNode);
            behavior.ExceptionThrown = true;
            behavior.ExceptionNodeIndex = exceptionNode.Index;
            behavior.ExceptionFullName = exception.GetType().FullName;
        }

        private static IEnumerable<T> Source<T>(FlowGraph graph, OperationBehavior behavior, FlowSequence<T> sequence, IEnumerable<T> source)
        {
            foreach (var item in source)
            {
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 0, item);
                yield return item;
            }
        }

        private static IEnumerable<T> Where<T>(FlowGraph graph, OperationBehavior behavior, FlowSequence<T> sequence, IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                if (Invoke(graph, behavior, lambdaNode, () => predicate(item)))
                {
                    sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, item);
                    graph.AddEdge(lambdaNode, sequence.CurrentNode);
                    yield return item;
                }
            }
        }

        private static IEnumerable<TResult> Select<T, TResult>(FlowGraph graph, OperationBehavior behavior, FlowSequence<TResult> sequence, IEnumerable<T> source, Func<T, TResult> selector)
        {
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                var result = Invoke(graph, behavior, lambdaNode, () => selector(item));
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, result);
                graph.AddEdge(lambdaNode, sequence.CurrentNode);
                yield return result;
            }
        }

        private static IEnumerable<T> Order<T, TKey>(FlowGraph graph, OperationBehavior behavior, FlowSequence<T> sequence, IEnumerable<T> source, Func<T, TKey> keySelector, bool descending)
        {
            var keyed = new List<Tuple<T, TKey, FlowNode>>();
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                keyed.Add(Tuple.Create(item, Invoke(graph, behavior, lambdaNode, () => keySelector(item)), lambdaNode));
            }
            var ordered = descending ? keyed.OrderByDescending(k => k.Item2) : keyed.OrderBy(k => k.Item2);
            foreach (var entry in ordered.ToList())
            {
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, entry.Item1);
                graph.AddEdge(entry.Item3, sequence.CurrentNode);
                yield return entry.Item1;
            }
        }

        /// <summary>
        /// An operator that asks its predicate about the items until <paramref name="goOn"/> says stop: each call is a lambda
        /// node; its one result is joined to the lambda nodes <paramref name="resultSources"/> picks (of the matching and of
        /// all evaluated ones).
        /// </summary>
        private static TResult FindMatches<T, TResult>(IEnumerable<T> source, Func<T, bool> predicate, OperatorLambdaMetaData metaData,
            Func<List<KeyValuePair<T, FlowNode>>, bool> goOn,
            Func<List<KeyValuePair<T, FlowNode>>, List<KeyValuePair<T, FlowNode>>, IEnumerable<KeyValuePair<T, FlowNode>>> resultSources,
            Func<List<KeyValuePair<T, FlowNode>>, TResult> result)
        {
            var graph = CurrentGraph;
            var behavior = Begin(graph, metaData, ExtensionRepresentationType.TerminationOperator, OperationConnectionType.LeftToRightItemToGroup, 1, source);
            var matched = new List<KeyValuePair<T, FlowNode>>();
            var evaluated = new List<KeyValuePair<T, FlowNode>>();
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                evaluated.Add(new KeyValuePair<T, FlowNode>(item, lambdaNode));
                if (Invoke(graph, behavior, lambdaNode, () => predicate(item)))
                {
                    matched.Add(new KeyValuePair<T, FlowNode>(item, lambdaNode));
                }
                if (!goOn(matched))
                {
                    break;
                }
            }
            var value = Invoke(graph, behavior, null, () => result(matched));
            var resultNode = graph.AddNode(behavior.OperationIndex, 1, value);
            foreach (var resultSource in resultSources(matched, evaluated))
            {
                graph.AddEdge(resultSource.Value, resultNode);
            }
            return value;
        }

        private static IEnumerable<TResult> SelectMany<T, TResult>(FlowGraph graph, OperationBehavior behavior, FlowSequence<TResult> sequence, IEnumerable<T> source, Func<T, IEnumerable<TResult>> selector)
        {
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                foreach (var result in Invoke(graph, behavior, lambdaNode, () => selector(item)))
                {
                    sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, result);
                    graph.AddEdge(lambdaNode, sequence.CurrentNode);
                    yield return result;
                }
            }
        }

        private static IEnumerable<IGrouping<TKey, T>> GroupBy<T, TKey>(FlowGraph graph, OperationBehavior behavior, FlowSequence<IGrouping<TKey, T>> sequence, IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var keyed = new List<Tuple<T, TKey, FlowNode>>();
            foreach (var consumed in Consume(source))
            {
                var item = consumed.Key;
                var lambdaNode = graph.AddNode(behavior.OperationIndex, 0, item);
                graph.AddEdge(consumed.Value, lambdaNode);
                keyed.Add(Tuple.Create(item, Invoke(graph, behavior, lambdaNode, () => keySelector(item)), lambdaNode));
            }
            foreach (var group in keyed.GroupBy(k => k.Item2).ToList())
            {
                var grouping = new LookupWrapper<TKey, T>.Grouping(group.Key, group.Select(k => k.Item1).ToList());
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, grouping);
                foreach (var member in group)
                {
                    graph.AddEdge(member.Item3, sequence.CurrentNode);
                }
                yield return grouping;
            }
        }

        private static IEnumerable<TResult> Custom<T, TResult>(FlowGraph graph, OperationBehavior behavior, FlowSequence<TResult> sequence, IEnumerable<T> source, Func<IEnumerable<T>, IEnumerable<TResult>> customOperator)
        {
            var read = Consume(source).Select(consumed =>
            {
                graph.AddEdge(consumed.Value, graph.AddNode(behavior.OperationIndex, 0, consumed.Key));
                return consumed.Key;
            });
            using (var results = Invoke(graph, behavior, null, () => customOperator(read).GetEnumerator()))
            {
                while (Invoke(graph, behavior, null, results.MoveNext))
                {
                    sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 1, results.Current);
                    yield return results.Current;
                }
            }
        }

        private static IEnumerable<T> Pass<T>(FlowGraph graph, OperationBehavior behavior, FlowSequence<T> sequence, IEnumerable<T> source, Func<int, bool> passes, Func<int, bool> isLast)
        {
            var index = 0;
            if (isLast(-1))
            {
                yield break;
            }
            foreach (var consumed in Consume(source))
            {
                var itemIndex = index++;
                if (!passes(itemIndex))
                {
                    continue;
                }
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 0, consumed.Key);
                graph.AddEdge(consumed.Value, sequence.CurrentNode);
                yield return consumed.Key;
                if (isLast(itemIndex))
                {
                    yield break;
                }
            }
        }

        private static IEnumerable<T> Distinct<T>(FlowGraph graph, OperationBehavior behavior, FlowSequence<T> sequence, IEnumerable<T> source)
        {
            var seen = new HashSet<T>();
            foreach (var consumed in Consume(source))
            {
                if (!seen.Add(consumed.Key))
                {
                    continue;
                }
                sequence.CurrentNode = graph.AddNode(behavior.OperationIndex, 0, consumed.Key);
                graph.AddEdge(consumed.Value, sequence.CurrentNode);
                yield return consumed.Key;
            }
        }

        /// <summary>The node that stands for the query's result, joined to what its last operator produced.</summary>
        private static void AddResultNode(FlowGraph graph)
        {
            var lastOperator = graph.Behaviors.OrderByDescending(b => b.OperationIndex).FirstOrDefault();
            if (lastOperator == null)
            {
                return;
            }
            var producedNodes = graph.Vertices
                .Where(v => v.OperatorIndex == lastOperator.OperationIndex && v.LambdaIndex == lastOperator.NumberOfLambdas).ToList();
            var resultNode = graph.AddNode(-1, 0, graph.Result, false);
            producedNodes.ForEach(node => graph.AddEdge(node, resultNode));
        }
    }
}

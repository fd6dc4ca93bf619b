using System;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    public class FlowGraphTests
    {
        /// <summary>
        /// Rewrites the query at the statement into wrapped operators, runs it, and reads the recorded flow back from the
        /// file the probe wrote, as the extension does.
        /// </summary>
        private static (FlowGraphSyntaxRewriter rewriter, FlowGraph graph, FlowGraphAnalyzer analyzer) RunQuery(string statement, int[] items, string otherClasses = "")
        {
            var query = new FluentQuery(otherClasses + "public static class Numbers { public static object Run(int[] items) { " + statement + " return result; } }");
            var rewriter = new FlowGraphSyntaxRewriter(query.FindQuery(), query.Model);
            rewriter.Visit(query.FindQuery());
            var probe = otherClasses + "public static class FlowProbe { public static DebuggerShared.Visualizer.FluentAnalysis.FlowGraph Run(int[] items) { return " +
                        rewriter.BuildGraphNode.ToFullString() + "; } }";
            var graph = (FlowGraph)FluentQuery.Run(probe, "FlowProbe", "Run", new object[] { items });
            var analyzer = new FlowGraphAnalyzer(FlowGraphProxy.DeserializeFromFile(graph.SerializeToFile()));
            return (rewriter, graph, analyzer);
        }

        [Fact]
        public void QueryRunThroughTheProbe_RecordsWhatEachOperatorPassedAndDropped()
        {
            var (rewriter, graph, analyzer) = RunQuery("var result = items.Where(x => x % 2 == 0).Select(x => x * 10).ToList();", new[] { 1, 2, 3, 4, 5, 6 });

            Assert.Equal(new[] { "items", "Where", "Select", "ToList" }, rewriter.ExtensionsByIndex.Select(n => rewriter.GetNameNode(n).ToString()));
            Assert.Null(graph.Exception);
            Assert.Equal(new[] { 20, 40, 60 }, (System.Collections.Generic.List<int>)graph.Result);

            // Where (operator 1) consumed the source's six items; those its predicate dropped produced nothing.
            var consumed = analyzer.Graph.GetConsumedIdentifier(1);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, graph.GetPayloadsByOperationAndLambdaIndex(consumed.OperationIndex, consumed.LambdaIndex).Cast<int>());
            var dropped = Enumerable.Range(0, 6).Where(i => analyzer.GetProducedIndexes(1, i).Length == 0).ToArray();
            Assert.Equal(new[] { 0, 2, 4 }, dropped);
            Assert.Equal(new[] { 1 }, analyzer.GetProducedIndexes(1, 3));
            var wherePassed = analyzer.Graph.GetProducedIdentifier(1);
            Assert.Equal(new[] { 2, 4, 6 }, graph.GetPayloadsByOperationAndLambdaIndex(wherePassed.OperationIndex, wherePassed.LambdaIndex).Cast<int>());

            // Select's second result came from the second item Where passed; ToList kept all three.
            Assert.Equal(new[] { 1 }, analyzer.GetConsumedIndexes(2, 1));
            var selected = analyzer.GetFlowNodeByNodeIdentifier(analyzer.GetProducedNodeIdentifier(2, 1));
            Assert.Equal(new object[] { 40 }, graph.GetPayloadsResultsByNodeIndexes(selected.Index));
            Assert.Equal(3, analyzer.Graph.GetResultsCount(3));
            Assert.Equal(P_F_A.ExtensionRepresentationType.TerminationOperator, analyzer.GetOperatorRepresentation(3).Representation);
        }

        [Fact]
        public void EachOperator_IsShownInTheResultsWindowByTheStateMadeForTheValuesItRecorded()
        {
            var (_, _, analyzer) = RunQuery("var result = items.Where(x => x > 1).OrderBy(x => -x).Take(2).Count();", new[] { 1, 2, 3, 4 });

            // The source and Count (one value) as the items they consumed; Where and OrderBy with what their lambda gave for
            // each item; Take as consumed and produced items in their order.
            Assert.Equal(
                new[]
                {
                    P_F_A.ExtensionRepresentationType.ConsumedSourceOnly,
                    P_F_A.ExtensionRepresentationType.ConsumedProjectionProduced,
                    P_F_A.ExtensionRepresentationType.ConsumedProjectionProduced,
                    P_F_A.ExtensionRepresentationType.ConsumedSourceProducedWithOrder,
                    P_F_A.ExtensionRepresentationType.ConsumedSourceOnly
                },
                Enumerable.Range(0, 5).Select(i => analyzer.GetOperatorRepresentation(i).ResultsRepresentation).ToArray());
            Assert.True(analyzer.GetOperatorRepresentation(4).PreferDisplayConsumedItems);
            Assert.False(analyzer.GetOperatorRepresentation(1).PreferDisplayConsumedItems);

            // ToList ends the query in items: consumed and produced.
            var (_, _, toList) = RunQuery("var result = items.ToList();", new[] { 1, 2 });
            Assert.Equal(P_F_A.ExtensionRepresentationType.ConsumedSourceHollow, toList.GetOperatorRepresentation(1).ResultsRepresentation);
        }

        [Fact]
        public void ExceptionInALambda_IsRecordedAgainstItsOperator()
        {
            var (_, graph, analyzer) = RunQuery("var result = items.Where(x => x > 0).Select(x => 10 / (x - 3)).ToList();", new[] { 1, 2, 3, 4 });

            Assert.IsType<DivideByZeroException>(graph.Exception);
            Assert.False(analyzer.Graph.GetOperatorBehavior(1).ExceptionThrown);
            var select = analyzer.Graph.GetOperatorBehavior(2);
            Assert.True(select.ExceptionThrown);
            Assert.Equal("System.DivideByZeroException", select.ExceptionFullName);

            // Select produced two results, then threw on the third item (3): its third produced node holds the exception.
            var thrownAt = analyzer.GetFlowNodeByNodeIdentifier(analyzer.GetProducedNodeIdentifier(2, 2));
            Assert.Equal(select.ExceptionNodeIndex, thrownAt.Index);
            Assert.Equal(new[] { 2 }, analyzer.GetConsumedIndexes(2, 2));
            Assert.False(analyzer.Graph.GetOperatorBehavior(3).ExceptionThrown);
            Assert.Equal(2, analyzer.Graph.GetResultsCount(3));
        }

        [Fact]
        public void GroupsAndPaths_FollowAnItemThroughTheOperators()
        {
            var (_, graph, analyzer) = RunQuery("var result = items.Where(x => x > 1).Select(x => x * 10).Count();", new[] { 1, 2, 3 });

            Assert.Equal(2, graph.Result);
            // Count joins every item it consumed into its one result: a single group of two.
            var countGroup = Assert.Single(analyzer.GetAllGroups(3));
            Assert.Equal(new[] { 0, 1 }, countGroup.Select(item => item.SourceNodeIdentifier.IndexInOperatorLambda).OrderBy(i => i));
            Assert.Empty(analyzer.GetAllGroups(0));

            // The path of the item 3, from the source to Count's result, through each lambda.
            var path = analyzer.GetDefaultEdgePathByNodeIdentifier(analyzer.GetProducedNodeIdentifier(1, 1)).ToList();
            Assert.Equal(new object[] { 3, 3, 3, 3, 30, 2 }, new[] { graph.GetPayload(path[0].Source) }.Concat(path.Select(e => graph.GetPayload(e.Target))));
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 3 }, new[] { path[0].Source.OperatorIndex }.Concat(path.Select(e => e.Target.OperatorIndex)));
        }

        [Fact]
        public void UsersOwnOperator_IsRecordedWithWhatItReadAndGave()
        {
            const string everyOther = "public static class Sequences { public static IEnumerable<T> EveryOther<T>(this IEnumerable<T> source) { " +
                                      "return source.Where((item, index) => index % 2 == 0); } }\n";
            var (rewriter, graph, analyzer) = RunQuery("var result = items.Where(x => x > 1).EveryOther().Select(x => x * 10).ToList();", new[] { 1, 2, 3, 4, 5 }, everyOther);

            Assert.Equal(new[] { "items", "Where", "EveryOther", "Select", "ToList" }, rewriter.ExtensionsByIndex.Select(n => rewriter.GetNameNode(n).ToString()));
            Assert.Equal(new[] { 20, 40 }, (System.Collections.Generic.List<int>)graph.Result);
            Assert.Equal(new[] { 2, 3, 4, 5 }, graph.GetPayloadsByOperationAndLambdaIndex(2, 0).Cast<int>());
            var produced = analyzer.Graph.GetProducedIdentifier(2);
            Assert.Equal(new[] { 2, 4 }, graph.GetPayloadsByOperationAndLambdaIndex(produced.OperationIndex, produced.LambdaIndex).Cast<int>());
            Assert.Equal(P_F_A.ExtensionRepresentationType.Independent, analyzer.GetOperatorRepresentation(2).Representation);
            Assert.Empty(analyzer.GetAllGroups(2));
            Assert.Equal(new[] { 1 }, analyzer.GetConsumedIndexes(3, 1));
        }

        [Fact]
        public void GroupBy_JoinsEachItemToItsGroup()
        {
            var (_, graph, analyzer) = RunQuery("var result = items.GroupBy(x => x % 3).Count(g => g.Count() > 2);", new[] { 1, 2, 3, 4, 5, 6, 7 });

            Assert.Equal(1, graph.Result);
            // GroupBy's groups, each with the items (keyed by its lambda) that went into it.
            var produced = analyzer.Graph.GetProducedIdentifier(1);
            var groups = analyzer.GetAllGroups(1).Where(g => g.First().TargetNodeIdentifier.LambdaIndex == produced.LambdaIndex).ToList();
            Assert.Equal(new[] { new[] { 1, 4, 7 }, new[] { 2, 5 }, new[] { 3, 6 } },
                groups.Select(g => g.Select(item => (int)graph.GetPayload(analyzer.GetFlowNodeByNodeIdentifier(item.SourceNodeIdentifier))).ToArray()));
            // Count's result came from the one group its predicate matched: the first.
            Assert.Equal(new[] { 0 }, analyzer.GetConsumedIndexes(2, 0));
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using P_F_A;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    public class FlowTracerTests
    {
        /// <summary>Rewrites the query at the statement with the tracer's calls, runs it and reads each operator's counts.</summary>
        private static Dictionary<int, TraceInfo> Trace(string statement, int[] items)
        {
            var query = new FluentQuery("public static class Numbers { public static object Run(int[] items) { " + statement + " return result; } }");
            var traced = new FlowTracerSyntaxRewriter(query.FindQuery(), query.Model).Visit(query.FindQuery());
            var probe = "public static class TraceProbe { public static string Run(int[] items) { return " + traced.ToFullString() + "; } }";
            return FlowTracer.ParseIndexes((string)FluentQuery.Run(probe, "TraceProbe", "Run", new object[] { items }));
        }

        [Fact]
        public void TracedQuery_CountsTheItemsOfEachOperator()
        {
            var traces = Trace("var result = items.Where(x => x % 2 == 0).OrderByDescending(x => x).Select(x => x * 10).ToList();", new[] { 1, 2, 3, 4, 5, 6, 7 });

            // Source, Where, OrderByDescending, Select, ToList.
            Assert.Equal(new[] { 7, 3, 3, 3, 3 }, Enumerable.Range(0, 5).Select(i => traces[i].NumberOfItems));
            Assert.DoesNotContain(traces.Values, t => t.HasException);
        }

        [Fact]
        public void ExceptionInALambda_IsTracedAgainstTheOperatorThatThrewIt()
        {
            var traces = Trace("var result = items.Where(x => x > 0).Select(x => 10 / (x - 3)).Count();", new[] { 1, 2, 3, 4 });

            Assert.True(traces[2].HasException);
            Assert.Equal("System.DivideByZeroException", traces[2].ExceptionFullName);
            Assert.Equal(2, traces[2].NumberOfItems);
            Assert.False(traces[1].HasException);
            Assert.Equal(3, traces[1].NumberOfItems);
            Assert.False(traces.ContainsKey(3) && traces[3].HasException);
        }
    }
}

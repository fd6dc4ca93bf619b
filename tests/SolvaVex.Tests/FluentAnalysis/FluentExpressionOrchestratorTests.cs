using System.Linq;
using System.Reflection;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Moq;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    [Collection("Visual Studio services")]
    public class FluentExpressionOrchestratorTests
    {
        [Fact]
        public void AQueryExpressionIsAnalysedAsTheMethodCallsItStandsForWithEachOperatorNamedAndPlacedByItsClause()
        {
            var query = new FluentQuery("class C { void M(int[] items) { var doubled = from x in items where x > 1 select x * 2; } }");
            var state = new FluentPartState(new JittedCodeEvaluator(new Mock<IRoslynServices>().Object, new JittedCodeModuleWeaver()));
            var orchestrator = new FluentExpressionOrchestrator(null, null, state, null, null, null, null, null, null, null, null, null);

            // What Update does with the statement the debugger stopped at, before it asks the debugged program for the counts.
            typeof(FluentExpressionOrchestrator).GetMethod("SetSyntaxNodeMapping", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(orchestrator, new object[] { query.Statement, query.Model });

            // The query is analysed as the calls the compiler makes of it.
            var invocation = state.FluentInvocations.Single();
            Assert.True(SyntaxFactory.AreEquivalent(SyntaxFactory.ParseExpression("items.Where(x => x > 1).Select(x => x * 2)"), invocation),
                invocation.ToString());
            // Each operator is the clause it stands for: named by its keyword, which its name annotation marks in the code.
            var parts = state.Parts.OrderBy(p => p.OperationIndex).ToList();
            Assert.Equal(new[] { "from", "where", "select" }, parts.Select(p => p.OperationName));
            Assert.All(parts, p => Assert.True(p.IsTransformedSyntax));
            Assert.Equal(new[] { "from", "where", "select" },
                parts.Select(p => query.Tree.GetText().ToString(p.InvocationNameVisualizationTarget.Span)));
            // A lambda made of a clause leads back to the clause's expression as written.
            Assert.Equal(new[] { "x > 1", "x * 2" },
                state.FluentLambdaToOriginalNodeMap.Values.OrderBy(info => info.Node.SpanStart).Select(info => info.Node.ToString()));
        }
    }
}

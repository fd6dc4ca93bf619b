using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    public class LinqFindersTests
    {
        private static FluentQuery Query(string statement)
        {
            return new FluentQuery(
                "public class Order { public int Id; public int[] Lines; }\n" +
                "public static class Orders { public static object Run(Order[] orders, int[] items) { " + statement + " return result; } }");
        }

        [Fact]
        public void TopMostExpression_IsTheWholeChainAndItsSourceTheCollection()
        {
            var query = Query("var result = orders.Where(o => o.Lines.Any(l => l > 2)).Select(o => o.Id).ToArray();");

            var topMost = query.FindQuery();

            Assert.Equal("orders.Where(o => o.Lines.Any(l => l > 2)).Select(o => o.Id).ToArray()", topMost.ToString());
            Assert.Equal("orders", new SourceCollectionFinder(topMost, query.Model).FindSourceCollection(false).ToString());
        }

        [Fact]
        public void QueryComprehension_IsFoundAsItself()
        {
            var query = Query("var result = from o in orders where o.Id > 1 select o.Id;");

            var found = new TopMostLinqExpressionFinder().FindTopMostLinqExpressions(query.Statement, query.Model, false).Single();

            Assert.IsType<QueryExpressionSyntax>(found);
        }

        [Fact]
        public void QueryOverIQueryable_IsRewrittenToRunInMemory()
        {
            var query = Query("var result = items.AsQueryable().Where(x => x > 2).Select(x => x + 1);");
            var statement = (LocalDeclarationStatementSyntax)query.Statement;
            var topMost = statement.Declaration.Variables.Single().Initializer.Value;
            var rewriter = new IQueryableToIEnumerableRewriter(query.Model);

            Assert.True(rewriter.IsRewriteRequired(topMost));
            var rewritten = rewriter.Rewrite(topMost, null, null);

            Assert.Equal("items.AsQueryable().Take(100000).ToList().Where(x => x > 2).Select(x => x + 1)", rewritten.NormalizeWhitespace().ToString());
            var where = rewriter.FluentToComprehensionMap.Keys.OfType<InvocationExpressionSyntax>().Single(i => i.ToString().EndsWith("Where(x => x > 2)"));
            Assert.Equal("items.AsQueryable().Where(x => x > 2)", rewriter.FluentToComprehensionMap[where].Node.ToString());

            // The rewritten query binds its operators to Enumerable, so it runs over the fetched rows.
            var tree = query.Tree.GetRoot().ReplaceNode(topMost, rewritten).SyntaxTree;
            var compilation = FluentQuery.Create("Rewritten", tree);
            var newWhere = tree.GetRoot().DescendantNodes().OfType<InvocationExpressionSyntax>().Single(i => i.Expression.ToString().EndsWith(".Where"));
            var symbol = (IMethodSymbol)compilation.GetSemanticModel(tree).GetSymbolInfo(newWhere).Symbol;
            Assert.Equal("System.Linq.Enumerable", symbol.ContainingType.ToDisplayString());
            var newQuery = tree.GetRoot().DescendantNodes().OfType<LocalDeclarationStatementSyntax>().Single().Declaration.Variables.Single().Initializer.Value;
            Assert.False(new IQueryableToIEnumerableRewriter(compilation.GetSemanticModel(tree)).IsRewriteRequired(newQuery));
        }
    }
}

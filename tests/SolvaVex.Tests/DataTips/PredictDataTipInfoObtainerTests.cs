using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement;
using Xunit;

namespace SolvaVex.Tests.DataTips
{
    public class PredictDataTipInfoObtainerTests
    {
        private const string Code = @"
class Shop
{
    int Sell(System.Collections.Generic.List<int> items, int price)
    {
        var count = items.Count;
        int total = 0;
        total = price * count;
        items.Add(5);
        return total;
    }
}";

        private static (string text, string span, string evaluated) DataTipOver(string tokenText, int occurrence = 0)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Code);
            SyntaxToken token = tree.GetRoot().DescendantTokens().Where(t => t.Text == tokenText).ElementAt(occurrence);
            var result = new PredictDataTipInfoObtainer(null).GetSpanAndEvaluation(null, tree, token, null);
            return (result.text, result.text == null ? null : Code.Substring(result.span.Start, result.span.Length), result.nodeToEvaluate?.ToString());
        }

        [Fact]
        public void TheDataTipShowsTheWholeExpressionTheHoveredNameBelongsTo()
        {
            // A member name: the member access, over the name.
            Assert.Equal(("items.Count", "Count", "items.Count"), DataTipOver("Count"));
            // A called method's name: the call, over the call.
            Assert.Equal(("items.Add(5)", "items.Add(5)", "items.Add(5)"), DataTipOver("Add"));
            // The left side of an assignment: its name, valued by the right side.
            Assert.Equal(("total", "total", "price * count"), DataTipOver("total", 1));
            // A local's name where it is declared: the local, valued by its declaration.
            Assert.Equal(("count", "count", "var count = items.Count;"), DataTipOver("count"));
            // A literal and the word var show nothing.
            Assert.Null(DataTipOver("5").text);
            Assert.Null(DataTipOver("var").text);
            // The name of the method where it is declared shows nothing either.
            Assert.Null(DataTipOver("Sell").text);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Xunit;

namespace SolvaVex.Tests.StatementVisualization
{
    public class SanitizerAndOzConvertTests
    {
        private const string Source = @"namespace Shop
{
    public enum Access { None = 0, Read = 1 }

    class Cart
    {
        int total, count;

        void Add(Order o, int[] items, int i)
        {
            total = o.Price * items[i] + 1;
            count = 5;
            var (x, y) = (o.Price, 2);
        }
    }
}";

        private static readonly SyntaxTree Tree = CSharpSyntaxTree.ParseText(Source);

        private static SyntaxNode Node(string text) =>
            Tree.GetRoot().DescendantNodes().OfType<ExpressionSyntax>().First(n => n.ToString() == text);

        private static Dictionary<string, bool?> WorthShowing(SimplifySanitizer sanitizer, params ExpressionWithValue[] values)
        {
            sanitizer.UpdateWorthShowingDataOver(values);
            return values.ToDictionary(v => v.Expression.ToString(), v => v.IsWorthShowingDataOver);
        }

        [Fact]
        public void OnlyValuesThatTheCodeDoesNotAlreadyShowAreWorthShowing()
        {
            var value = new PrimitiveDataValue(3);
            var worth = WorthShowing(new SimplifySanitizerVS15(),
                new ExpressionWithValue(Node("o.Price * items[i] + 1"), value),
                new ExpressionWithValue(Node("o.Price"), value),
                new ExpressionWithValue(Node("items[i]"), value),
                new ExpressionWithValue(Node("o"), value),                 // a short name left of a member access
                new ExpressionWithValue(Node("items"), value),             // the array of an element access
                new ExpressionWithValue(Node("1"), value),                 // a literal
                new ExpressionWithValue(Node("total"), value),             // the target of an assignment
                new ExpressionWithValue(Node("count = 5"), value),         // the assignment of a literal
                new ExpressionWithValue(Node("(o.Price, 2)"), new NotDisplayDataValue(value)),
                new ExpressionWithValue(Node("var (x, y)"), value));       // a deconstruction is shown from C# 7 on

            Assert.Equal(new[] { "o.Price * items[i] + 1", "o.Price", "items[i]", "var (x, y)" },
                worth.Where(w => w.Value == true).Select(w => w.Key));
            Assert.All(worth.Values, w => Assert.NotNull(w));

            var beforeCSharp7 = WorthShowing(new SimplifySanitizer(), new ExpressionWithValue(Node("var (x, y)"), value));
            Assert.False(beforeCSharp7["var (x, y)"]);
        }

        [Fact]
        public void ValuesTurnIntoProtocolObjectsWithSpansFromTheStartOfTheirContainer()
        {
            var method = Tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single();
            var expression = Node("o.Price * items[i]");
            var access = (INamedTypeSymbol)CSharpCompilation.Create("shop", new[] { Tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetTypeByMetadataName("Shop.Access");

            var oz = OzConvert.ToOzExpressionWithValue(new ExpressionWithValue(expression, new EnumDataValue(access, 1, null)), access, method);

            Assert.Equal("o.Price * items[i]", oz.Value.Name);
            Assert.Equal("o.Price * items[i]", oz.Value.InternalName);
            Assert.Equal("Read", oz.Value.Value);
            Assert.Equal("Shop.Access", oz.Value.Type);
            Assert.Equal(new[] { 3, 21, 3, 39 }, new[] { oz.TextSpan.Start.Line, oz.TextSpan.Start.Column, oz.TextSpan.End.Line, oz.TextSpan.End.Column });

            // Spans relative to the whole file come back to the node's span
            var fileSpan = OzConvert.ToNormalizedOzTextSpan(expression, Tree.GetRoot());
            Assert.Equal(expression.Span, OzConvert.GetRoslynSpan(Tree, fileSpan));
            Assert.Equal(fileSpan.Start.Column, OzConvert.ToNormalizedOzTextSpan(expression.Span, Tree.GetRoot()).Start.Column);
        }
    }
}

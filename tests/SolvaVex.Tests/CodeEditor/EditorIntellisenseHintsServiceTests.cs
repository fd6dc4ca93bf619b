using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using Xunit;

namespace SolvaVex.Tests.CodeEditor
{
    public class EditorIntellisenseHintsServiceTests
    {
        private const string Source = @"
using System;
class Shop
{
    int _stock;
    static int _opened;
    int Stock() { return _stock; }
    static void Open(int day, int hour)
    {
        int before = 1;
        int unused = 2;
        Func<int, int> add = extra => { int sum = extra + before + day; /*here*/ int later = sum; return later; };
        int after = 3;
    }
}";

        [Fact]
        public void Inside_a_lambda_of_a_static_method_only_its_variables_declared_so_far_what_it_captures_and_static_members_are_offered()
        {
            var tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Shop", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var lookup = new IntellisenseSymbolsLookupParams
            {
                SemanticModel = compilation.GetSemanticModel(tree),
                PositionInModel = Source.IndexOf("/*here*/"),
                IntellisenseTargetString = "s",
                PositionInTargetString = 1,
            };

            var offered = new EditorIntellisenseHintsService().GetAvailableSymbols(lookup).AvailableSymbols.Select(s => s.Name).ToList();

            Assert.Subset(offered.ToHashSet(), new[] { "sum", "extra", "before", "day", "_opened", "Open", "Shop", "System" }.ToHashSet());
            Assert.DoesNotContain("later", offered);
            Assert.DoesNotContain("unused", offered);
            Assert.DoesNotContain("after", offered);
            Assert.DoesNotContain("hour", offered);
            Assert.DoesNotContain("_stock", offered);
            Assert.DoesNotContain("Stock", offered);
        }
    }
}

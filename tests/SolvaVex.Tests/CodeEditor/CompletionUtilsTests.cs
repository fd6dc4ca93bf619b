using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using Xunit;

namespace SolvaVex.Tests.CodeEditor
{
    public class CompletionUtilsTests
    {
        private const string Source = @"
using System.Collections.Generic;
class Basket<T>
{
    public int Count { get; set; }
    public IEnumerable<TOut> Select<TOut>(System.Func<T, TOut> f) { return null; }
    public void Clear() { }
}";

        [Fact]
        public void Generic_types_and_methods_are_offered_with_angle_brackets_and_the_rest_by_name()
        {
            var tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Shop", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var basket = compilation.GetTypeByMetadataName("Basket`1");

            Assert.Equal("Basket<>", CompletionUtils.ConvertSymbolToDisplayText(basket));
            Assert.Equal("Select<>", CompletionUtils.ConvertSymbolToDisplayText(basket.GetMembers("Select").Single()));
            Assert.Equal("Clear", CompletionUtils.ConvertSymbolToDisplayText(basket.GetMembers("Clear").Single()));
            Assert.Equal("Count", CompletionUtils.ConvertSymbolToDisplayText(basket.GetMembers("Count").Single()));
            Assert.Equal("Count", CompletionUtils.ConvertSymbolToCode(basket.GetMembers("Count").Single()));
        }
    }
}

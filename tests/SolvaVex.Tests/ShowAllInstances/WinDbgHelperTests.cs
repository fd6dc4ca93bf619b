using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using Xunit;

namespace SolvaVex.Tests.ShowAllInstances
{
    public class WinDbgHelperTests
    {
        [Fact]
        public void GenericTypesGetTheNameThatDebuggerHostLooksUp()
        {
            var tree = CSharpSyntaxTree.ParseText(@"namespace Shop { class Order {} class Cart<T> {}
                class Holder { System.Collections.Generic.Dictionary<string, Cart<Order>> Field; Cart<Order[]> Orders; } }");
            var compilation = CSharpCompilation.Create("Shop", new[] {tree}, new[] {MetadataReference.CreateFromFile(typeof(object).Assembly.Location)});
            var holder = compilation.GetTypeByMetadataName("Shop.Holder");
            var closed = ((IFieldSymbol) holder.GetMembers("Field")[0]).Type;

            Assert.Equal("Shop.Order", WinDbgHelper.ToWinDbgTypeName(compilation.GetTypeByMetadataName("Shop.Order")));
            Assert.Equal("System.Collections.Generic.Dictionary`2[[System.String, mscorlib], [Shop.Cart`1[[Shop.Order, Shop]], Shop]]",
                WinDbgHelper.ToWinDbgTypeName(closed));
            Assert.Equal("Shop.Cart`1[[Shop.Order[], Shop]]", WinDbgHelper.ToWinDbgTypeName(((IFieldSymbol) holder.GetMembers("Orders")[0]).Type));
            Assert.Equal("Shop.Cart`1", WinDbgHelper.ToWinDbgTypeName(compilation.GetTypeByMetadataName("Shop.Cart`1")));
        }
    }
}

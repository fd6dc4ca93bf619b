using DebuggerShared;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using Xunit;
using Property = SolvaVex.Tests.Commands.DebugValueTests.Property;

namespace SolvaVex.Tests.WatchTree
{
    // The paths from a watch tree node's value to its children's values.
    public class ObjectPathTests
    {
        private static DebugValue Order(params Property[] members) =>
            new DebugValue(new Property("order", "order", "Shop.Order", "{Shop.Order}", members), false);

        [Fact]
        public void IndexedAndMemberPathsFindTheChildValueOrMissing()
        {
            var order = Order(new Property("Id", "order.Id", "int", "42"), new Property("Name", "order.Name", "string", "\"Tom\""));

            var second = new IndexedAccessObjectPath(order, "Shop.Order", 1);
            Assert.Equal("Name", second.DisplayName);
            Assert.Equal("Tom", second.EvaluateFor(order, false).PrimitiveValue);
            Assert.Same(MissingDataValue.Instance, second.EvaluateFor(Order(new Property("Id", "order.Id", "int", "1")), false));
            Assert.Same(MissingDataValue.Instance, second.EvaluateFor(MissingDataValue.Instance, false));

            Assert.Equal(42, new MemberReferenceObjectPath("Shop.Order", "Id").EvaluateFor(order, false).PrimitiveValue);
            Assert.Same(MissingDataValue.Instance, new MemberReferenceObjectPath("Shop.Order", "Total").EvaluateFor(order, false));
        }

        [Fact]
        public void APathAppliesToItsTypeAndDerivedTypesAndEqualsTheSameMemberOfTheSameType()
        {
            var compilation = CSharpCompilation.Create("Shop", new[] { CSharpSyntaxTree.ParseText(
                "namespace Shop { class Order {} class BigOrder : Order {} class Customer {} }") },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var path = new MemberReferenceObjectPath("Shop.Order", "Id");

            Assert.True(path.AppliesTo(compilation.GetTypeByMetadataName("Shop.BigOrder")));
            Assert.False(path.AppliesTo(compilation.GetTypeByMetadataName("Shop.Customer")));
            Assert.Equal(new MemberReferenceObjectPath("Shop.Order", "Id"), path);
            Assert.NotEqual(new MemberReferenceObjectPath("Shop.Customer", "Id"), path);
        }
    }
}

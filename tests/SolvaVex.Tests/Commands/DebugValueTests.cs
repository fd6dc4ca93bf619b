using System.Collections.Generic;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.Infrastructure.Strings;
using Xunit;

namespace SolvaVex.Tests.Commands
{
    public class DebugValueTests
    {
        /// <summary>A property of the debugger's value tree, as Visual Studio's debugger would give it.</summary>
        internal class Property : IVsDebugPropertyAbstraction
        {
            public Property(string name, string fullName, string type, string value, params Property[] members)
            {
                DisplayName = name;
                FullName = fullName;
                Type = type;
                Value = value;
                Members = members;
            }

            public string DisplayName { get; }
            public string FullName { get; }
            public string Type { get; }
            public string Value { get; set; }
            public Property[] Members { get; }
            public bool IsExpandable => Members.Length > 0;
            public IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection() => Members;
        }

        private static Property Order() =>
            new Property("order", "order", "Shop.IOrder {Shop.Order}", "{Shop.Order}",
                new Property("Id", "order.Id", "int", "42"),
                new Property("Name", "order.Name", "string", "\"Tom \\\"T\\\"\""),
                new Property("Initial", "order.Initial", "char", "84 'T'"),
                new Property("Customer", "order.Customer", "Shop.Customer", "null"));

        [Fact]
        public void ReadsTypesValuesAndMembersAsTheDebuggerShowsThem()
        {
            var order = new DebugValue(Order(), false);

            Assert.Equal("Shop.IOrder", order.DeclaredTypeReference);
            Assert.Equal("Shop.Order", order.ConcreteTypeReference);
            Assert.False(order.IsPrimitive);
            Assert.Equal(new[] { "Id", "Name", "Initial", "Customer" }, order.GetMembersNames());

            var id = (DebugValue)order.GetMemberForComparison("Id");
            Assert.Same(order, id.Parent);
            Assert.Equal("order.Id", id.InternalName);
            Assert.Equal(42, id.PrimitiveValue);
            Assert.Equal("Tom \"T\"", order.DataMembers[1].PrimitiveValue);
            Assert.Equal('T', order.DataMembers[2].PrimitiveValue);
            Assert.Equal('\n', new DebugValue(new Property("c", "c", "char", "10 '\\n'"), false).PrimitiveValue);
            Assert.True(order.DataMembers[3].IsNull);
            Assert.False(order.DataMembers[3].HasDataMembers);
        }

        [Fact]
        public void SnapshotKeepsTheValuesReadSoFarAndIsStale()
        {
            Property property = Order();
            var order = new DebugValue(property, false);
            Assert.Equal(4, order.DataMembers.Count);

            var snapshot = (DebugValue)order.MakeSnapshotCopy("before");
            ((Property)property.Members[0]).Value = "43";

            Assert.True(snapshot.IsStale);
            Assert.False(order.IsStale);
            Assert.Equal("before", snapshot.DisplayName);
            Assert.Equal(42, snapshot.GetMemberForComparison("Id").PrimitiveValue);
            Assert.True(((DebugValue)snapshot.GetMemberForComparison("Id")).IsStale);
            Assert.Null(snapshot.CastTo("Shop.Order"));
        }

        [Fact]
        public void ConditionLiteralsAreWrittenAsCSharp()
        {
            var order = new DebugValue(Order(), false);
            Assert.True(DataValueToCodeLiteralConverter.TryConvertToText(order.DataMembers[1], out string name));
            Assert.Equal("\"Tom \\\"T\\\"\"", name);
            Assert.True(DataValueToCodeLiteralConverter.TryConvertToText(order.DataMembers[3], out string customer));
            Assert.Equal("null", customer);
            Assert.False(DataValueToCodeLiteralConverter.TryConvertToText(order, out _));
        }

        [Fact]
        public void CollectionItemsLoseTheDebuggerTypeProxy()
        {
            Assert.Equal("orders[0].Lines[2]",
                "(new System.Collections.Generic.Mscorlib_CollectionDebugView<Shop.Line>((new System.Collections.Generic.Mscorlib_CollectionDebugView<Shop.Order>(orders)).Items[0].Lines)).Items[2]"
                    .ShortenStringByRemovingDebuggerTypeProxy());
            Assert.Equal("GetOrders(a, (b))[1]",
                "(new System.Linq.SystemCore_EnumerableDebugView(GetOrders(a, (b)))).Items[1]".ShortenStringByRemovingDebuggerTypeProxy());
        }

        [Fact]
        public void AddToWatchIsOfferedWithTheShortExpressionButNotInTheWatchItself()
        {
            var item = new DebugValue(new Property("[0]", "(new System.Collections.Generic.Mscorlib_CollectionDebugView<int>(my_list)).Items[0]", "int", "7"), false);
            var builder = new AddToWatchMenuItemBuilder(new AddToWatchContextCommand());

            var offered = builder.Build(ExpressionTextAndValue.FromDebugValue(item, SolvaVexContext.DataTip));
            Assert.True(offered.IsVisible);
            Assert.Equal("Add to watch: my__list[0]", offered.Header.ToString());

            Assert.False(builder.Build(ExpressionTextAndValue.FromDebugValue(item, SolvaVexContext.WatchInOut)).IsVisible);
            Assert.Null(ExpressionTextAndValue.FromDebugValue(null, SolvaVexContext.DataTip));
        }

        [Fact]
        public void GoToTypeIsNotOfferedWhereTheTypeIsNotKnownInTheBrokenCode()
        {
            // Outside a break there is no code to find the type in.
            var order = new DebugValue(Order(), false);
            Assert.False(new GoToTypeContextCommand(null).CanExecute(ExpressionTextAndValue.FromDebugValue(order, SolvaVexContext.DataTip)));
            Assert.False(new GoToTypeContextCommand(null).CanExecute(null));
        }
    }
}

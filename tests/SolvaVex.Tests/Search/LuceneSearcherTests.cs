using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lucene.Net.Store;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using Xunit;

namespace SolvaVex.Tests.Search
{
    public class LuceneSearcherTests
    {
        // An order's object graph as JsonDebugPropertyConverter reads it from the shim's JSON: every member with the
        // debugger's name, value, type and expression, and its location (the indexes of the members leading to it).
        private static JsonDebugProperty[] ReadOrderGraph()
        {
            var order = new JsonDebugProperty("order", "Order A-17", "Shop.Order", "order", "0");
            var number = new JsonDebugProperty("Number", "\"A-17\"", "string", "order.Number", "0,0");
            var customer = new JsonDebugProperty("Customer", "Shop.Customer", "Shop.Customer", "order.Customer", "0,1");
            var name = new JsonDebugProperty("Name", "\"Ada\"", "string", "order.Customer.Name", "0,1,0");
            var address = new JsonDebugProperty("Address", "Shop.Address", "Shop.Address", "order.Customer.Address", "0,1,1");
            var city = new JsonDebugProperty("City", "\"Haifa\"", "string", "order.Customer.Address.City", "0,1,1,0");
            var lines = new JsonDebugProperty("Lines", "Count = 1", "System.Collections.Generic.List<Shop.Line>", "order.Lines", "0,2");
            var line = new JsonDebugProperty("[0]", "Shop.Line", "Shop.Line", "order.Lines[0]", "0,2,0");
            var product = new JsonDebugProperty("Product", "\"Adapter\"", "string", "order.Lines[0].Product", "0,2,0,0");
            var anonymous = new JsonDebugProperty("Tag", "{ Hidden = Haifa }", "<>f__AnonymousType0<string>", "order.Tag", "0,3");
            address.AddDataMember(city);
            customer.AddDataMember(name);
            customer.AddDataMember(address);
            line.AddDataMember(product);
            lines.AddDataMember(line);
            order.AddDataMember(number);
            order.AddDataMember(customer);
            order.AddDataMember(lines);
            order.AddDataMember(anonymous);
            return new[] { number, name, city, address, customer, product, line, lines, anonymous, order };
        }

        private static LuceneSearcher IndexOrder()
        {
            var searcher = new LuceneSearcher(new RAMDirectory());
            searcher.Indexer.Initialize();
            foreach (var property in ReadOrderGraph())
            {
                searcher.Indexer.IndexDataInBackground((property, property.Location, true));
            }
            searcher.Indexer.EndIndexing();
            var waiting = Stopwatch.StartNew();
            while (searcher.Indexer.IsInIndexingProgress && waiting.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.False(searcher.Indexer.IsInIndexingProgress);
            return searcher;
        }

        private static string[] Locations(LuceneSearcher searcher, string query) =>
            searcher.Search(query).Select(d => d.GetField("Location").GetStringValue()).OrderBy(l => l).ToArray();

        [Fact]
        public void FindsANestedMemberByNameAndByValueWithItsLocation()
        {
            var searcher = IndexOrder();
            try
            {
                Assert.Equal(new[] { "0,1,1,0" }, Locations(searcher, "City"));
                Assert.Equal(new[] { "0,1,1,0" }, Locations(searcher, "haif"));
                Assert.Equal(new[] { "0,2,0,0" }, Locations(searcher, "Adapter"));
                // A collection item is indexed by its value alone, and an anonymous type's member not at all.
                Assert.Empty(Locations(searcher, "Hidden"));
                Assert.Equal(new[] { "Haifa" }, searcher.GetSuggestions("haif").Select(s => s.Text));
            }
            finally
            {
                searcher.Close();
            }
        }

        [Fact]
        public void AQuotedWordMatchesWholeWordsOnlyAndAnEmptyQueryNothing()
        {
            var searcher = IndexOrder();
            try
            {
                // Unquoted words match as prefixes: "Ada" finds the customer's name and the "Adapter" product.
                Assert.Equal(new[] { "0,1,0", "0,2,0,0" }, Locations(searcher, "Ada"));
                Assert.Equal(new[] { "0,1,0" }, Locations(searcher, "\"Ada\""));
                Assert.Empty(searcher.Search(""));
                Assert.Empty(searcher.Search("*"));
                // A slash is text to search for, not the start of a regular expression.
                Assert.Empty(searcher.Search("Haifa/Ada"));
            }
            finally
            {
                searcher.Close();
            }
        }
    }
}

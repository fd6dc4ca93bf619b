// The shim is referenced under an alias: it compiles its own copy of SolvaVex.Infrastructure's StreamExtensions.
extern alias shim;

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DiffPlex;
using DiffPlex.DiffBuilder.Model;
using Newtonsoft.Json.Linq;
using shim::SolvaVex.Debugger.Shim.SerializeIntoJson;
using SolvaVex.DebuggerSharedPro.Commands.Watch;
using SolvaVex.DebuggerSharedPro.Visualizer;
using SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow;
using Xunit;

namespace SolvaVex.Tests.Compare
{
    public class DiffModelTests
    {
        public class Line
        {
            public string Product;
            public int Quantity;
        }

        public class Order
        {
            public string Number { get; set; }
            public string Customer { get; set; }
            public List<Line> Lines { get; set; }
        }

        private static int _operation;

        // The value's object graph as the shim writes it inside the debugged program, one member a line.
        private static CompareData SerializeForComparison(string name, object value)
        {
            string id = $"{Process.GetCurrentProcess().Id}_cmp{Interlocked.Increment(ref _operation)}";
            string cancellationSignalName = "SolvaVex.SerializationCancellation.PID" + id;
            string filePath = Path.Combine(Path.GetTempPath(), "SolvaVexCompareTest" + id + ".json");
            using (new EventWaitHandle(false, EventResetMode.AutoReset, cancellationSignalName))
            {
                Assert.Null(Serializer.SerializeToJsonFile(filePath, value, 4, cancellationSignalName,
                    "SolvaVex.PropertyNameCollector" + id, "SolvaVex.SkipSignalListener" + id, 12000, false, false, false, true));
                string json = JToken.Parse(File.ReadAllText(filePath)).ToString();
                File.Delete(filePath);
                return new CompareData(name, json);
            }
        }

        private static Order CreateOrder(string customer, int inkQuantity) => new Order
        {
            Number = "A-17",
            Customer = customer,
            Lines = new List<Line> { new Line { Product = "Pen", Quantity = 3 }, new Line { Product = "Ink", Quantity = inkQuantity } }
        };

        [Fact]
        public void TwoObjectGraphsDifferingInTwoMembersGiveADiffModelWithExactlyThoseLinesChanged()
        {
            var left = SerializeForComparison("order", CreateOrder("Ada", 1));
            var right = SerializeForComparison("otherOrder", CreateOrder("Bea", 12));

            var model = new DiffModel
            {
                Model = new CharacterBasedSideBySideBuilder(new Differ()).BuildDiffModel(left.Data.ToString(), right.Data.ToString()),
                ColorizingMode = ColorizingMode.Deep,
                IsDocumentFullyLoaded = true
            };

            var changedOld = model.Model.OldText.Lines.Where(l => l.Type != ChangeType.Unchanged).ToList();
            var changedNew = model.Model.NewText.Lines.Where(l => l.Type != ChangeType.Unchanged).ToList();
            Assert.Equal(new[] { "\"Customer\": \"Ada\",", "\"Quantity\": 1" }, changedOld.Select(l => l.Text.Trim()));
            Assert.Equal(new[] { "\"Customer\": \"Bea\",", "\"Quantity\": 12" }, changedNew.Select(l => l.Text.Trim()));
            Assert.All(changedOld.Concat(changedNew), l => Assert.Equal(ChangeType.Modified, l.Type));
            Assert.Equal(model.Model.OldText.Lines.Count, model.Model.NewText.Lines.Count);

            // Deep colorizing goes down to the characters of a changed word: "Ada" -> "Bea" keeps its "a".
            var changedWord = changedNew[0].SubPieces.Single(w => w.Type == ChangeType.Modified);
            Assert.Equal("Bea", changedWord.Text);
            Assert.Equal(new[] { "B", "e" }, changedWord.SubPieces.Where(c => c.Type == ChangeType.Inserted).Select(c => c.Text));
        }
    }
}

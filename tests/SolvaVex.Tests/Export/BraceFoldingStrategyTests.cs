using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using Xunit;

namespace SolvaVex.Tests.Export
{
    public class BraceFoldingStrategyTests
    {
        // C# as the export window shows an exported value.
        private const string ExportedCode =
            "var order = new Order\n" +
            "{\n" +
            "    Number = \"A-17\",\n" +
            "    Customer = new Customer { Name = \"Ada\" },\n" +
            "    Lines = new List<Line>\n" +
            "    {\n" +
            "        new Line { Product = \"Pen\" }\n" +
            "    }\n" +
            "};";

        [Fact]
        public void FoldsBracesSpanningLinesOnly()
        {
            var foldings = new BraceFoldingStrategy().CreateNewFoldings(new TextDocument(ExportedCode), out int firstErrorOffset).ToList();

            Assert.Equal(-1, firstErrorOffset);
            var expected = new[]
            {
                (ExportedCode.IndexOf("{\n    Number"), ExportedCode.LastIndexOf('}') + 1),
                (ExportedCode.IndexOf("{\n        new Line"), ExportedCode.IndexOf("}\n};") + 1)
            };
            Assert.Equal(expected, foldings.Select(f => (f.StartOffset, f.EndOffset)));
        }
    }
}

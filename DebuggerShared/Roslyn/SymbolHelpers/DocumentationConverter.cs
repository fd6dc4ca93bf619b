using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp;

namespace DebuggerShared.Roslyn.SymbolHelpers
{
    /// <summary>A symbol's XML documentation comment as plain text: its summary and what it returns.</summary>
    public static class DocumentationConverter
    {
        public static DocumentationComment GetStructuredDocumentation(ISymbol symbol, string lineEnding)
        {
            string xml = symbol.GetDocumentationCommentXml();
            if (string.IsNullOrWhiteSpace(xml))
            {
                return new DocumentationComment { SummaryText = string.Empty, ReturnsText = string.Empty };
            }
            XElement root;
            try
            {
                root = XElement.Parse(xml);
            }
            catch (XmlException)
            {
                return new DocumentationComment { SummaryText = xml.Trim(), ReturnsText = string.Empty };
            }
            return new DocumentationComment
            {
                SummaryText = ToText(root.Element("summary"), lineEnding),
                ReturnsText = ToText(root.Element("returns"), lineEnding)
            };
        }

        // The element's text, with <see cref="T:X"/> and <paramref name="x"/> written as their names and each line trimmed.
        private static string ToText(XElement element, string lineEnding)
        {
            if (element == null)
            {
                return string.Empty;
            }
            string text = string.Concat(element.Nodes().Select(node => node is XElement reference
                ? (string)reference.Attribute("cref")?.Value.Split(':').Last() ?? (string)reference.Attribute("name") ?? reference.Value
                : node.ToString()));
            return string.Join(lineEnding, text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
        }
    }
}

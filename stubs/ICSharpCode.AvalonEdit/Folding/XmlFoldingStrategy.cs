// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): folds each XML element that spans more than one line.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            var foldings = CreateNewFoldings(document, out var firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var foldings = new List<NewFolding>();
            var starts = new Stack<int>();
            firstErrorOffset = -1;
            var reader = new XmlTextReader(new StringReader(document.Text)) { XmlResolver = null };
            try
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                    {
                        // The reader's position is the element's name, one past its '<'.
                        starts.Push(OffsetOf(document, reader.LineNumber, reader.LinePosition) - 1);
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && starts.Count > 0)
                    {
                        var start = starts.Pop();
                        var end = document.Text.IndexOf('>', OffsetOf(document, reader.LineNumber, reader.LinePosition)) + 1;
                        if (end > start && document.Text.IndexOf('\n', start, end - start) >= 0)
                        {
                            foldings.Add(new NewFolding(start, end));
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                firstErrorOffset = OffsetOf(document, ex.LineNumber, ex.LinePosition);
            }
            return foldings.OrderBy(f => f.StartOffset).ToList();
        }

        private static int OffsetOf(TextDocument document, int lineNumber, int linePosition)
        {
            var line = document.Lines[System.Math.Max(0, System.Math.Min(lineNumber, document.Lines.Count) - 1)];
            return System.Math.Min(line.Offset + System.Math.Max(0, linePosition - 1), document.TextLength);
        }
    }
}

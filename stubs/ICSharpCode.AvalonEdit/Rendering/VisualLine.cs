// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a document line as the text view shows it,
// cut into elements that line transformers colour.
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class VisualLine
    {
        internal VisualLine(DocumentLine line)
        {
            FirstDocumentLine = line;
            LastDocumentLine = line;
            Elements = new List<VisualLineElement> { new VisualLineElement(0, line.Length, new VisualLineElementTextRunProperties()) };
        }

        public DocumentLine FirstDocumentLine { get; }

        public DocumentLine LastDocumentLine { get; }

        public List<VisualLineElement> Elements { get; }
    }
}

// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the text an editor shows, and its lines.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument : ITextSource
    {
        private string _text;

        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string text)
        {
            Text = text;
        }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                Lines = SplitLines(_text);
            }
        }

        public int TextLength => Text.Length;

        public IList<DocumentLine> Lines { get; private set; }

        public char GetCharAt(int offset) => Text[offset];

        public string GetText(ISegment segment) => Text.Substring(segment.Offset, segment.Length);

        private static IList<DocumentLine> SplitLines(string text)
        {
            var lines = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\r' && text[i] != '\n')
                {
                    continue;
                }
                lines.Add(new DocumentLine(lines.Count + 1, start, i - start));
                if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                {
                    i++;
                }
                start = i + 1;
            }
            lines.Add(new DocumentLine(lines.Count + 1, start, text.Length - start));
            return lines;
        }
    }
}

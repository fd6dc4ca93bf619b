// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the text an editor shows.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument : ITextSource
    {
        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; set; }

        public int TextLength => Text.Length;

        public char GetCharAt(int offset) => Text[offset];
    }
}

// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): read access to a text.
namespace ICSharpCode.AvalonEdit.Document
{
    public interface ITextSource
    {
        string Text { get; }

        int TextLength { get; }

        char GetCharAt(int offset);
    }
}

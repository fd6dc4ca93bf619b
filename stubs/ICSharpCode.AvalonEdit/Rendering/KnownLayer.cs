// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the layers of a text view, back to front.
namespace ICSharpCode.AvalonEdit.Rendering
{
    public enum KnownLayer
    {
        Background,
        Selection,
        Text,
        Caret
    }
}

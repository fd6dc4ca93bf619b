// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): a named colour of a highlighting definition.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingColor
    {
        public string Name { get; set; }

        public HighlightingBrush Foreground { get; set; }
    }
}

// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the brush of a highlighting colour.
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(ITextRunConstructionContext context);
    }
}

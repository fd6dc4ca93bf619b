// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): what a line transformer works on.
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }

        TextView TextView { get; }

        VisualLine VisualLine { get; }
    }
}

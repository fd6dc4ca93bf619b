// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): draws behind the text of a text view.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }

        void Draw(TextView textView, DrawingContext drawingContext);
    }
}

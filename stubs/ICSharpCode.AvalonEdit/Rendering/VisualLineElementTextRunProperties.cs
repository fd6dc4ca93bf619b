// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): how a piece of a line is drawn.
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class VisualLineElementTextRunProperties
    {
        public Brush ForegroundBrush { get; private set; }

        public Brush BackgroundBrush { get; private set; }

        public void SetForegroundBrush(Brush foregroundBrush) => ForegroundBrush = foregroundBrush;

        public void SetBackgroundBrush(Brush backgroundBrush) => BackgroundBrush = backgroundBrush;

        public VisualLineElementTextRunProperties Clone() => (VisualLineElementTextRunProperties)MemberwiseClone();
    }
}

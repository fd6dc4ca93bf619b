// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the editor's text area, which shows its text view.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : Control
    {
        public TextArea()
        {
            TextView = new TextView();
            AddVisualChild(TextView);
            AddLogicalChild(TextView);
        }

        public TextView TextView { get; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => TextView;

        protected override Size MeasureOverride(Size constraint)
        {
            TextView.Measure(constraint);
            return TextView.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            TextView.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}

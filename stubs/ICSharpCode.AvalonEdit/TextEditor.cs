// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the editor control, a scroll viewer around the text
// area; its text is its document's.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit.Editing")]
[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit.Rendering")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty =
            ScrollViewer.HorizontalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor));

        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            ScrollViewer.VerticalScrollBarVisibilityProperty.AddOwner(typeof(TextEditor));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor), new PropertyMetadata(false));

        private readonly ScrollViewer _scrollViewer;

        public TextEditor()
        {
            TextArea = new TextArea();
            _scrollViewer = new ScrollViewer { Content = TextArea };
            _scrollViewer.SetBinding(ScrollViewer.HorizontalScrollBarVisibilityProperty,
                new System.Windows.Data.Binding(nameof(HorizontalScrollBarVisibility)) { Source = this });
            _scrollViewer.SetBinding(ScrollViewer.VerticalScrollBarVisibilityProperty,
                new System.Windows.Data.Binding(nameof(VerticalScrollBarVisibility)) { Source = this });
            _scrollViewer.ScrollChanged += (sender, args) =>
                TextArea.TextView.SetScrollOffset(new Vector(args.HorizontalOffset, args.VerticalOffset));
            AddVisualChild(_scrollViewer);
            AddLogicalChild(_scrollViewer);
        }

        public TextArea TextArea { get; }

        public TextEditorOptions Options => TextArea.TextView.Options;

        public TextDocument Document
        {
            get => TextArea.TextView.Document;
            set => TextArea.TextView.Document = value;
        }

        public string Text
        {
            get => Document.Text;
            set
            {
                Document.Text = value ?? string.Empty;
                TextArea.TextView.Redraw();
                TextArea.TextView.InvalidateMeasure();
                OnTextChanged(EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;

        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowLineNumbers
        {
            get => (bool)GetValue(ShowLineNumbersProperty);
            set => SetValue(ShowLineNumbersProperty, value);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            _scrollViewer.ScrollToVerticalOffset(offset);
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            _scrollViewer.ScrollToHorizontalOffset(offset);
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _scrollViewer;

        protected override Size MeasureOverride(Size constraint)
        {
            _scrollViewer.Measure(constraint);
            return _scrollViewer.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _scrollViewer.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}

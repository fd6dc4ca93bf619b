// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): shows a document, one visual line per document
// line in a fixed-width font, runs its line transformers over each line and its background renderers behind the text, and
// underlines web and e-mail addresses as links while its options say so.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView : FrameworkElement
    {
        private static readonly Regex LinkRegex = new Regex(@"\b(https?://|ftp://|www\.)[^\s""'<>]*[^\s""'<>.,;:!?)]", RegexOptions.IgnoreCase);
        private static readonly Regex MailRegex = new Regex(@"\b[\w.%+-]+@[\w-]+(\.[\w-]+)+\b");

        private TextDocument _document = new TextDocument();
        private List<VisualLine> _visualLines;

        public TextView()
        {
            Options.PropertyChanged += (sender, args) => Redraw();
        }

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        public TextDocument Document
        {
            get => _document;
            set
            {
                _document = value ?? new TextDocument();
                Redraw();
            }
        }

        public IList<IVisualLineTransformer> LineTransformers { get; } = new ObservableCollection<IVisualLineTransformer>();

        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new ObservableCollection<IBackgroundRenderer>();

        public double DefaultLineHeight { get; } = 16;

        public double WideSpaceWidth { get; } = 7;

        public Vector ScrollOffset { get; private set; }

        public event EventHandler ScrollOffsetChanged;

        public double DocumentHeight => Document.Lines.Count * DefaultLineHeight;

        public ReadOnlyCollection<VisualLine> VisualLines
        {
            get
            {
                EnsureVisualLines();
                return _visualLines.AsReadOnly();
            }
        }

        public void EnsureVisualLines()
        {
            if (_visualLines != null)
            {
                return;
            }
            _visualLines = Document.Lines.Select(line => new VisualLine(line)).ToList();
            foreach (var visualLine in _visualLines)
            {
                var context = new TextRunConstructionContext(Document, this, visualLine);
                foreach (var transformer in LineTransformers)
                {
                    transformer.Transform(context, visualLine.Elements);
                }
            }
        }

        public void Redraw()
        {
            _visualLines = null;
            InvalidateVisual();
        }

        internal void SetScrollOffset(Vector offset)
        {
            ScrollOffset = offset;
            InvalidateVisual();
            ScrollOffsetChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (var renderer in BackgroundRenderers.Where(r => r.Layer == KnownLayer.Background))
            {
                renderer.Draw(this, drawingContext);
            }

            var typeface = new Typeface("Consolas");
            for (var i = 0; i < VisualLines.Count; i++)
            {
                var line = VisualLines[i].FirstDocumentLine;
                foreach (var element in VisualLines[i].Elements)
                {
                    var text = Document.Text.Substring(line.Offset + element.RelativeTextOffset, element.DocumentLength);
                    var origin = new Point(element.RelativeTextOffset * WideSpaceWidth, i * DefaultLineHeight);
                    var properties = element.TextRunProperties;
                    if (properties?.BackgroundBrush != null)
                    {
                        drawingContext.DrawRectangle(properties.BackgroundBrush, null,
                            new Rect(origin, new Size(text.Length * WideSpaceWidth, DefaultLineHeight)));
                    }
                    drawingContext.DrawText(new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, 12,
                        properties?.ForegroundBrush ?? Brushes.Black), origin);
                }
                DrawLinks(drawingContext, Document.Text.Substring(line.Offset, line.Length), i * DefaultLineHeight + DefaultLineHeight - 2);
            }
        }

        private void DrawLinks(DrawingContext drawingContext, string lineText, double underlineY)
        {
            var links = Enumerable.Empty<Match>();
            if (Options.EnableHyperlinks)
            {
                links = links.Concat(LinkRegex.Matches(lineText).Cast<Match>());
            }
            if (Options.EnableEmailHyperlinks)
            {
                links = links.Concat(MailRegex.Matches(lineText).Cast<Match>());
            }

            var pen = new Pen(Brushes.Blue, 1);
            foreach (var link in links)
            {
                drawingContext.DrawLine(pen, new Point(link.Index * WideSpaceWidth, underlineY),
                    new Point((link.Index + link.Length) * WideSpaceWidth, underlineY));
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var lines = Document.Lines;
            var longest = lines.Count == 0 ? 0 : lines.Max(l => l.Length);
            return new Size(longest * WideSpaceWidth, lines.Count * DefaultLineHeight);
        }

        private sealed class TextRunConstructionContext : ITextRunConstructionContext
        {
            public TextRunConstructionContext(TextDocument document, TextView textView, VisualLine visualLine)
            {
                Document = document;
                TextView = textView;
                VisualLine = visualLine;
            }

            public TextDocument Document { get; }

            public TextView TextView { get; }

            public VisualLine VisualLine { get; }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>Draws the floating adornments of one text view on its adornment layer, placed again at each layout.</summary>
    public class FloatingAdornmentManager
    {
        private readonly IWpfTextView _view;
        private readonly IAdornmentLayer _layer;
        private readonly List<FloatingAdornmentTag> _tags = new List<FloatingAdornmentTag>();

        public FloatingAdornmentManager(IWpfTextView view, string layerName)
        {
            _view = view;
            _layer = view.GetAdornmentLayer(layerName);
            _view.LayoutChanged += (s, e) => PlaceAll();
        }

        public void Add(FloatingAdornmentTag tag)
        {
            Remove(tag.Target);
            _tags.Add(tag);
            PlaceAll();
        }

        public void Remove(VisualizationTarget target)
        {
            FloatingAdornmentTag tag = _tags.FirstOrDefault(t => t.Target.Equals(target));
            if (tag != null)
            {
                _tags.Remove(tag);
                _layer.RemoveAdornment(tag.Element);
            }
        }

        private void PlaceAll()
        {
            _layer.RemoveAllAdornments();
            if (_view.TextViewLines == null)
            {
                return;
            }
            foreach (FloatingAdornmentTag tag in _tags)
            {
                Place(tag);
            }
        }

        private void Place(FloatingAdornmentTag tag)
        {
            ITextSnapshot snapshot = _view.TextSnapshot;
            int start = System.Math.Min(tag.Target.Span.Start, snapshot.Length);
            var span = new SnapshotSpan(snapshot, start, System.Math.Min(tag.Target.Span.Length, snapshot.Length - start));
            IWpfTextViewLine line = _view.TextViewLines.GetTextViewLineContainingBufferPosition(span.Start);
            if (line == null || line.VisibilityState == VisibilityState.Unattached || line.VisibilityState == VisibilityState.Hidden)
            {
                return;
            }
            tag.Element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect anchor = tag.AnchorTarget == AnchorTarget.AlwaysInTarget && span.Length > 0 && _view.TextViewLines.GetMarkerGeometry(span) != null
                ? _view.TextViewLines.GetMarkerGeometry(span).Bounds
                : new Rect(line.TextLeft, line.TextTop, line.TextWidth, line.TextHeight);
            double left;
            switch (tag.Positioning)
            {
                case FloatingPositioning.TopRightOfLine:
                    left = _view.ViewportRight - tag.Element.DesiredSize.Width;
                    break;
                case FloatingPositioning.PerLine:
                    left = anchor.Left;
                    break;
                default:
                    left = anchor.Right;
                    break;
            }
            left += tag.Offset;
            if (tag.ColisionBehavior == ColisionBehavior.Hide && tag.Positioning != FloatingPositioning.Right && left < line.TextRight &&
                left + tag.Element.DesiredSize.Width > line.TextLeft)
            {
                return;
            }
            Canvas.SetLeft(tag.Element, left);
            Canvas.SetTop(tag.Element, line.Top + tag.VerticalOffset);
            _layer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative, null, tag.Target, tag.Element, null);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Probing
{
    /// <summary>
    /// Draws a control into an adornment layer of the code view that had the focus last, just right of a position of the
    /// code (line and column counted from 1), moving with the text; where other opened controls already stand there, the
    /// control goes below them. It draws one control at a time.
    /// </summary>
    public class DrawingMechanism
    {
        private const double Margin = 8;

        private readonly string _layerName;
        private readonly IEnumerable<FrameworkElement> _openedControls;
        private IAdornmentLayer _layer;
        private FrameworkElement _drawn;

        public DrawingMechanism(string layerName, IEnumerable<FrameworkElement> openedControls)
        {
            _layerName = layerName;
            _openedControls = openedControls ?? Enumerable.Empty<FrameworkElement>();
        }

        public void Draw(FrameworkElement control, DebuggerPosition location)
        {
            IWpfTextView view = VisualStudioServices.VsTextManager.GetLastActiveCodeView()?.GetTextViewHost()?.TextView;
            if (view == null || location.Line < 1 || location.Line > view.TextSnapshot.LineCount)
            {
                return;
            }
            Clear();
            ITextSnapshotLine line = view.TextSnapshot.GetLineFromLineNumber(location.Line - 1);
            SnapshotPoint point = line.Start + Math.Max(0, Math.Min(location.Column, line.Length));
            ITextViewLine viewLine = view.GetTextViewLineContainingBufferPosition(point);
            double left = (point == line.End ? viewLine.TextRight : viewLine.GetCharacterBounds(point).Left) + Margin;
            control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(control, left);
            Canvas.SetTop(control, GetFreeTop(control, left, viewLine.Top));
            _layer = view.GetAdornmentLayer(_layerName);
            _layer.AddAdornment(AdornmentPositioningBehavior.TextRelative, line.Extent, control, control, (tag, element) => _drawn = null);
            _drawn = control;
        }

        public void Clear()
        {
            if (_drawn != null)
            {
                _layer?.RemoveAdornment(_drawn);
                _drawn = null;
            }
        }

        // The first top, from the wanted one down, where the control does not cover another opened control.
        private double GetFreeTop(FrameworkElement control, double left, double top)
        {
            Size size = control.DesiredSize;
            bool moved = true;
            while (moved)
            {
                var rect = new Rect(left, top, size.Width, size.Height);
                FrameworkElement covered = _openedControls.FirstOrDefault(other => other != control && other.IsVisible
                    && Overlaps(rect, new Rect(Canvas.GetLeft(other), Canvas.GetTop(other), other.ActualWidth, other.ActualHeight)));
                moved = covered != null;
                if (moved)
                {
                    top = Canvas.GetTop(covered) + covered.ActualHeight;
                }
            }
            return top;
        }

        // True where the two rectangles share an area, not just an edge.
        private static bool Overlaps(Rect a, Rect b)
        {
            return a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;
        }
    }
}

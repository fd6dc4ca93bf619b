using System;
using System.Windows;
using System.Windows.Shapes;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace SolvaVex.DebuggerSharedPro.Behaviors
{
    /// <summary>
    /// Keeps a line of a code adornment drawn from where it starts (X1, Y1) to a window (a data tip), ending at a point
    /// of the window (<c>windowAnchorX</c>, <c>windowAnchorY</c> from its top left corner); it follows the window as it
    /// moves or changes size and the text view as it scrolls, and hides the line when the window closes or it is disposed.
    /// </summary>
    public sealed class LineToWindowConnector : IDisposable
    {
        private readonly IWpfTextView _textView;
        private readonly Line _line;
        private readonly Window _window;
        private readonly int _windowAnchorX;
        private readonly int _windowAnchorY;

        public LineToWindowConnector(IWpfTextView textView, Line line, Window window, int windowAnchorX, int windowAnchorY)
        {
            _textView = textView;
            _line = line;
            _window = window;
            _windowAnchorX = windowAnchorX;
            _windowAnchorY = windowAnchorY;
            _window.LocationChanged += OnWindowMoved;
            _window.SizeChanged += OnWindowMoved;
            _window.Closed += OnWindowClosed;
            _textView.LayoutChanged += OnLayoutChanged;
            _line.Visibility = Visibility.Visible;
            Update();
        }

        public void Dispose()
        {
            _window.LocationChanged -= OnWindowMoved;
            _window.SizeChanged -= OnWindowMoved;
            _window.Closed -= OnWindowClosed;
            _textView.LayoutChanged -= OnLayoutChanged;
            _line.Visibility = Visibility.Collapsed;
        }

        private void OnWindowMoved(object sender, EventArgs e) => Update();

        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e) => Update();

        private void OnWindowClosed(object sender, EventArgs e) => Dispose();

        private void Update()
        {
            if (PresentationSource.FromVisual(_line) == null)
            {
                return;
            }
            // The window's position is in WPF units on the screen; the line's own coordinates are found from physical pixels.
            var anchor = WpfUtils.ConvertFromWpfToPhysicalCoordinate(new Point(_window.Left + _windowAnchorX, _window.Top + _windowAnchorY));
            Point end = _line.PointFromScreen(anchor);
            _line.X2 = end.X;
            _line.Y2 = end.Y;
        }
    }
}

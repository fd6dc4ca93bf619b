using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>The line drawn from a margin glyph to the window it opened (its end, relative to the glyph).</summary>
    public class LineConnectorViewModel : ObservableObject
    {
        private double _lineEndX;
        private double _lineEndY;
        private bool _isVisible;

        public double LineEndX { get => _lineEndX; set => Set(ref _lineEndX, value); }

        public double LineEndY { get => _lineEndY; set => Set(ref _lineEndY, value); }

        public bool IsVisible { get => _isVisible; set => Set(ref _isVisible, value); }
    }
}

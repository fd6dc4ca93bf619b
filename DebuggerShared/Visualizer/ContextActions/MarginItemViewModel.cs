using DebuggerShared.ContextActions;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>A margin item as the margin shows it: where its glyph stands, whether it is hidden, which icon it shows.</summary>
    public class MarginItemViewModel : ObservableObject
    {
        private double _top;
        private double _height;
        private bool _isHidden;
        private string _iconUri;

        public MarginItemViewModel(MarginItem marginItem)
        {
            MarginItem = marginItem;
            _iconUri = marginItem.IconUri;
        }

        public MarginItem MarginItem { get; }

        public int LineNumberOneBased => MarginItem.LineNumber;

        public int LineNumberZeroBased => MarginItem.LineNumber - 1;

        public VisualStudioMode AvailableInModes => MarginItem.AvailableInModes;

        public double Top { get => _top; set => Set(ref _top, value); }

        public double Height { get => _height; set => Set(ref _height, value); }

        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }

        public string IconUri { get => _iconUri; set => Set(ref _iconUri, value); }

        public string GetEmphasizedIcon(VisualStudioMode mode) => MarginItem.GetEmphasizedIcon(mode);
    }
}

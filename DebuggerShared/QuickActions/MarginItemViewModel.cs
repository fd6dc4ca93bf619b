using DebuggerShared.ContextActions;
using DebuggerShared.Services;

namespace DebuggerShared.QuickActions
{
    /// <summary>A glyph of the quick-actions margin: the line it stands on (counted from 1), where the margin draws it and its icon.</summary>
    public class MarginItemViewModel : ObservableObject
    {
        private double _top;
        private double _height = double.NaN;
        private bool _isHidden;
        private string _iconUri;

        public MarginItemViewModel(int lineNumberOneBased, string iconUri, VisualStudioMode availableInModes)
        {
            LineNumberOneBased = lineNumberOneBased;
            _iconUri = iconUri;
            AvailableInModes = availableInModes;
        }

        public int LineNumberOneBased { get; }

        public int LineNumberZeroBased => LineNumberOneBased - 1;

        /// <summary>The modes the item shows in.</summary>
        public VisualStudioMode AvailableInModes { get; }

        public double Top { get => _top; set => Set(ref _top, value); }

        public double Height { get => _height; set => Set(ref _height, value); }

        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }

        public string IconUri { get => _iconUri; set => Set(ref _iconUri, value); }

        /// <summary>The icon to show in <paramref name="mode"/>.</summary>
        public virtual string GetEmphasizedIcon(VisualStudioMode mode) => IconUri;
    }
}

using System.Windows;
using System.Windows.Media;

namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>A run of a menu item's header, with its own colour or weight.</summary>
    public class RichTextFragment
    {
        public RichTextFragment(string text)
        {
            Text = text;
        }

        public RichTextFragment(string text, Brush foreground) : this(text)
        {
            _foreground = foreground;
        }

        public RichTextFragment(string text, FontWeight fontWeight) : this(text)
        {
            OpenTypeFontWeight = fontWeight.ToOpenTypeWeight();
        }

        public string Text { get; }

        // Kept as an object, so that a header can be made where WPF cannot be loaded (only showing it needs the brush).
        private readonly object _foreground;

        /// <summary>The colour of the run; null takes the menu's own.</summary>
        public Brush Foreground => (Brush)_foreground;

        /// <summary>The weight of the run as an OpenType weight; null takes the menu's own.</summary>
        public int? OpenTypeFontWeight { get; }

        /// <summary>Whether the run's underscores are shown as they are, not taken as an access key.</summary>
        public bool SuppressMnemonicsSupport { get; set; }

        public static implicit operator RichTextFragment(string text) => new RichTextFragment(text);

        public override string ToString() => Text;
    }
}

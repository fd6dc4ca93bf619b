using System.Windows;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>A floating adornment: the element drawn for a target, and how it is placed.</summary>
    public class FloatingAdornmentTag
    {
        public FloatingAdornmentTag(VisualizationTarget target, FrameworkElement element, double offset, FloatingPositioning positioning)
        {
            Target = target;
            Element = element;
            Offset = offset;
            Positioning = positioning;
        }

        public VisualizationTarget Target { get; }

        public FrameworkElement Element { get; }

        /// <summary>The horizontal distance from the place <see cref="Positioning"/> gives.</summary>
        public double Offset { get; }

        public double VerticalOffset { get; set; }

        public FloatingPositioning Positioning { get; }

        public AnchorTarget AnchorTarget { get; set; }

        public ColisionBehavior ColisionBehavior { get; set; }
    }
}

/*
 * Shows an underline on a Hyperlink only while the pointer is over it. Attaching clears the
 * existing decorations and hooks the mouse enter and leave events, and detaching unhooks those
 * events.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    internal class UnderlineOnHoverBehavior : Behavior<Hyperlink>
    {
        protected override void OnAttached()
        {
            // This replaces any underline from the style with an empty collection, so the link
            // starts without one.
            AssociatedObject.TextDecorations = new TextDecorationCollection();
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.MouseLeave += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.TextDecorations.Clear();
        }

        private void OnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            AssociatedObject.TextDecorations.Add(TextDecorations.Underline);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.MouseLeave -= OnMouseLeave;
        }
    }
}

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public static class SizeChangedEventArgsExtensions
    {
        /// <summary>
        /// While a scroll bar's thumb of the resized window is being dragged, moves the window by the change of its width,
        /// so that its right edge (where the vertical scroll bar is) stays under the mouse.
        /// </summary>
        public static void KeepMouseOverScrollThumb(this SizeChangedEventArgs e)
        {
            var window = e.Source as Window ?? Window.GetWindow(e.Source as DependencyObject);
            var thumb = Mouse.Captured as Thumb;
            if (window == null || thumb == null || !e.WidthChanged || Window.GetWindow(thumb) != window)
            {
                return;
            }
            window.Left -= e.NewSize.Width - e.PreviousSize.Width;
        }
    }
}

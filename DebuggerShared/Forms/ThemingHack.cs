using System.Windows;
using System.Windows.Controls.Primitives;

namespace DebuggerShared.Forms
{
    /// <summary>Undoes Visual Studio's theming where a control keeps WPF's own look.</summary>
    public static class ThemingHack
    {
        /// <summary>
        /// Visual Studio gives every scroll bar in its windows a themed implicit style; a plain <see cref="ScrollBar"/> style in
        /// the element's resources hides it, so the element and its children show WPF's default scroll bars.
        /// </summary>
        public static void SetUnthemedScrollbars(FrameworkElement element)
        {
            element.Resources[typeof(ScrollBar)] = new Style(typeof(ScrollBar));
        }
    }
}

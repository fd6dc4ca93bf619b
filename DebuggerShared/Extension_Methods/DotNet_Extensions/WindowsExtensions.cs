using System.Linq;
using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class WindowsExtensions
    {
        /// <summary>Places the window so that its centre is at the point (in screen coordinates).</summary>
        public static void CenterWindowAroundPoint(this Window window, Point center)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = center.X - window.ActualWidth / 2;
            window.Top = center.Y - window.ActualHeight / 2;
        }

        /// <summary>The application's window that is active now, else its main window.</summary>
        public static Window GetActiveWindow()
        {
            var application = Application.Current;
            return application?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? application?.MainWindow;
        }

        /// <summary>
        /// Places the window beside the other one, level with its top: to its right where the screen has room, else to its
        /// left. Without another window it stays where it is.
        /// </summary>
        public static void PositionWindowRelativeToOtherWindow(this Window window, Window other)
        {
            if (other == null || !other.IsVisible)
            {
                return;
            }
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            var right = other.Left + other.ActualWidth;
            window.Left = right + window.ActualWidth <= SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth
                ? right
                : other.Left - window.ActualWidth;
            window.Top = other.Top;
        }

        /// <summary>Places the window at the centre of Visual Studio's main window.</summary>
        public static void CenterWindowToVisualStudioWindow(this Window window)
        {
            var main = VisualStudioServices.Dte.MainWindow;
            window.CenterWindowAroundPoint(new Point(main.Left + main.Width / 2.0, main.Top + main.Height / 2.0));
        }
    }
}

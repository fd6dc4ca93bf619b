using System.Windows;
using DebuggerShared.Services;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class WindowExtensions
    {
        /// <summary>Places the window so that its centre is at the point (in screen coordinates).</summary>
        public static void CenterWindowAroundPoint(this Window window, Point center)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = center.X - window.ActualWidth / 2;
            window.Top = center.Y - window.ActualHeight / 2;
        }

        /// <summary>Places the window at the centre of Visual Studio's main window.</summary>
        public static void CenterWindowToVisualStudioWindow(this Window window)
        {
            var main = VisualStudioServices.Dte.MainWindow;
            window.CenterWindowAroundPoint(new Point(main.Left + main.Width / 2.0, main.Top + main.Height / 2.0));
        }
    }
}

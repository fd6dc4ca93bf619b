using System;
using System.Windows;
using System.Windows.Media;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    /// <summary>Screen positions between physical pixels (what Windows and Visual Studio report) and WPF's device-independent units.</summary>
    public static class WpfUtils
    {
        public static Point ConvertFromPhysicalToWpfCoordinate(Point physicalPoint)
        {
            return FromDevice().Transform(physicalPoint);
        }

        public static void ConvertFromPhysicalToWpfCoordinate(double physicalX, double physicalY, out int wpfX, out int wpfY)
        {
            var point = ConvertFromPhysicalToWpfCoordinate(new Point(physicalX, physicalY));
            wpfX = (int)Math.Round(point.X);
            wpfY = (int)Math.Round(point.Y);
        }

        /// <summary>
        /// Moves the window so that at least <paramref name="visiblePart"/> units of it stay on the screens in each
        /// direction; gives the window's size.
        /// </summary>
        public static Size ConstraintWindowByScreenBoundaries(this Window window, int visiblePart)
        {
            double minLeft = SystemParameters.VirtualScreenLeft + visiblePart - window.ActualWidth;
            double maxLeft = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - visiblePart;
            double minTop = SystemParameters.VirtualScreenTop;
            double maxTop = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - visiblePart;
            window.Left = Math.Max(minLeft, Math.Min(maxLeft, window.Left));
            window.Top = Math.Max(minTop, Math.Min(maxTop, window.Top));
            return new Size(window.ActualWidth, window.ActualHeight);
        }

        /// <summary>The point, in physical screen pixels, of a point in WPF's device-independent units.</summary>
        public static Point ConvertFromWpfToPhysicalCoordinate(Point wpfPoint)
        {
            Matrix toDevice = FromDevice();
            toDevice.Invert();
            return toDevice.Transform(wpfPoint);
        }

        // The main window's device transform (the screen's DPI); none outside a WPF application.
        private static Matrix FromDevice()
        {
            var mainWindow = Application.Current?.MainWindow;
            var source = mainWindow == null ? null : PresentationSource.FromVisual(mainWindow);
            return source?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
        }
    }
}

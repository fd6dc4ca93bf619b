using System.Windows;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>Screen points between physical pixels and WPF's device-independent units (<see cref="WpfUtils"/>).</summary>
    public static class PointExtensions
    {
        public static Point ConvertFromWpfToPhysicalCoordinate(this Point wpfPoint)
        {
            return WpfUtils.ConvertFromWpfToPhysicalCoordinate(wpfPoint);
        }

        public static Point ConvertFromPhysicalToWpfCoordinate(this Point physicalPoint)
        {
            return WpfUtils.ConvertFromPhysicalToWpfCoordinate(physicalPoint);
        }
    }
}

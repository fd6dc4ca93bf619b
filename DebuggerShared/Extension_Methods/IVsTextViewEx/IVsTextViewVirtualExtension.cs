namespace DebuggerShared.Extension_Methods.IVsTextViewEx
{
    public static class IVsTextViewVirtualExtension
    {
        /// <returns>A length measured on a zoomed code view (zoom level in percent) as it is in the view's own, unzoomed
        /// coordinates, in which the margin's elements are laid out.</returns>
        public static double CalculateOriginalValueBeforeZooming(double zoomLevel, double zoomedValue)
        {
            return zoomedValue * 100.0 / zoomLevel;
        }
    }
}

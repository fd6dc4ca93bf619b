/*
 * Vertical placement direction: top, bottom, or None for neither.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    public enum VerticalDirection
    {
        Top,
        Bottom,
        None,
    }
}

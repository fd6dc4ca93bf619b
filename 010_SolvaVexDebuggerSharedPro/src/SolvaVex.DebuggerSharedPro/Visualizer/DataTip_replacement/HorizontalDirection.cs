/*
 * Horizontal placement direction: left, right, or None for neither.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement
{
    public enum HorizontalDirection
    {
        Left,
        Right,
        None
    }
}

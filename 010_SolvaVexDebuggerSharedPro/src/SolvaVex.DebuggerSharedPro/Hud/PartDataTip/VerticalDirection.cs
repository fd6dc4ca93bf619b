/*
 * Vertical placement direction: top, bottom, or None for neither.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    public enum VerticalDirection
    {
        Top,
        Bottom,
        None
    }
}

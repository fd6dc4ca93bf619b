/*
 * Horizontal placement direction: left, right, or None for neither.
 */
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    public enum HorizontalDirection
    {
        Left,
        Right,
        None
    }
}

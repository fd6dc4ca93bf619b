namespace SolvaVex.CloudDebugger.Protocol
{
    /// <summary>
    /// Four adornment placements; Top is 0 and so the default.
    /// </summary>
    public enum OzAdornmentPosition
    {
        Top,
        Bottom,
        Above,
        Inlined
    }
}

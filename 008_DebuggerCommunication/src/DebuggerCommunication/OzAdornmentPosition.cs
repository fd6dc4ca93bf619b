namespace SolvaVex.CloudDebugger.Protocol
{
    public enum OzAdornmentPosition
    {
        Top,
        Bottom
    }
}

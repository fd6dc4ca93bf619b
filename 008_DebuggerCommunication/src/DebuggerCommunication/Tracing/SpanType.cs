namespace SolvaVex.CloudDebugger.Protocol.Tracing
{
    /// <summary>
    /// Three span kinds; Entry is 0 and so the default.
    /// </summary>
    public enum SpanType
    {
        Entry,
        Exit,
        Local
    }
}

namespace SolvaVex.CloudDebugger.Protocol.Glass
{
    /// <summary>
    /// Three debugger states; Detached is value 0 and so the default.
    /// </summary>
    public enum DebuggerState
    {
        Detached,
        Breaked,
        Running
    }
}

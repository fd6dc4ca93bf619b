namespace SolvaVex.CloudDebugger.Protocol
{
    /// <summary>
    /// None is explicitly 0, the default; Merge and SignUp follow as 1 and 2.
    /// </summary>
    public enum InitAction
    {
        None = 0,
        Merge,
        SignUp
    }
}

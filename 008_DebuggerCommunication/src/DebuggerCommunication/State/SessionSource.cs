namespace SolvaVex.CloudDebugger.Protocol.State
{
    /// <summary>
    /// Four session origins; VisualStudio is 0 and so the default.
    /// </summary>
    public enum SessionSource
    {
        VisualStudio,
        DumpUpload,
        ApplicationInsights,
        CloudDebuggerAgent
    }
}

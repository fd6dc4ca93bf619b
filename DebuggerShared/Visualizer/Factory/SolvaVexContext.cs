namespace DebuggerShared.Visualizer.Factory
{
    /// <summary>Where in SolvaVex a value or command is shown (reported with telemetry, and steering what menus offer).</summary>
    public enum SolvaVexContext
    {
        None,
        Visualizer,
        DataTip,
        Hovering,
        ForeseeTip,
        Exceptions,
        Breakpoints,
        Tracepoint,
        WhenHit,
        DiffCompare,
        FluentAnalysis,
        FluentPart,
        Foreach,
        Local,
        MultiCodeDirectionOutputPane,
        ObjectBrowser,
        ObjectTree,
        Other,
        StringMapTwoDimensionalArray,
        StringMultiDimensionalArray,
        WatchInOut,
        WatchList
    }
}

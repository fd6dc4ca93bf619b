namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.DataGrid
{
    /// <summary>Where the tracepoint messages' text filter stands: none, asked for, or applied to the grid.</summary>
    public enum FilterState
    {
        None,
        ApplyFilter,
        Filtered
    }
}

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The watch control of the LINQ analysis' results and part data tips: the watch tree's control, which the LINQ views
    /// (the results window, the part data tip, their connector) tell apart by its type.
    /// </summary>
    public class FluentGenericWatchControl : GenericWatchControl
    {
    }
}

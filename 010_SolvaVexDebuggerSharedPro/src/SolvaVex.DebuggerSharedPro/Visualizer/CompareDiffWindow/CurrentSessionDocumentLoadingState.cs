namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    public enum CurrentSessionDocumentLoadingState
    {
        /// <summary>
        /// Loading is member zero and therefore the default value, not None.
        /// </summary>
        Loading,
        /// <summary>
        /// Represents the loading state where only the first 5 nodes are loaded 
        /// </summary>
        Loaded,
        LoadingFailed,
        None,
        LoadingRest
    }
}

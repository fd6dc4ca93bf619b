namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    /// <summary>
    /// Shallow is member zero and therefore the default mode.
    /// </summary>
    public enum ColorizingMode
    {
        /// <summary>
        ///Only the roots of the properties are colored, if there are children added every leaf which is of primitive type will be colored with insert/remove
        /// </summary>
        Shallow,
        /// <summary>
        ///Every property is colored with insert/remove, not only if colors description
        /// </summary>
        Deep
    }
}

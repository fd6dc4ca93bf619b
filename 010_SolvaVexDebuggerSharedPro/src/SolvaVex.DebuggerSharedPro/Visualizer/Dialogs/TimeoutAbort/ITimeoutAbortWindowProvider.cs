namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.TimeoutAbort
{
    /// <summary>
    /// The result is never null, unlike the new snapshot window provider.
    /// </summary>
    public interface ITimeoutAbortWindowProvider
    {
        /// <summary>
        /// Will ask for the user choice about what action to take neccessary for fixing analysed stack timeout callstack
        /// </summary>
        TimeoutAbortWindowResult ShowTimeoutAbortWindow();
    }
}

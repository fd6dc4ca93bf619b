namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    /// <summary>
    /// The state a model can serve in respect to the current session
    /// </summary>
    public enum ExceptionRelevanceState
    {
        /// <summary>
        /// CurrentSession is member zero, so a default value refers to the current session.
        /// </summary>
        CurrentSession,
        PreviousSession
    }
}

namespace P_F_A
{
    /// <summary>Calls the extension makes into the debugged program once it has read a query's flow.</summary>
    public static class Misc
    {
        /// <summary>Forgets the flow graphs recorded so far (and the items they hold).</summary>
        public static void ClearProbeCache()
        {
            EnumerableWrapperExtensions.ClearExistingFlowGraphs();
        }
    }
}

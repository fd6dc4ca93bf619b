namespace SolvaVex.CloudDebugger.Protocol.State
{
    /// <summary>
    /// Two strategy choices; ByVersion is 0 and so the default.
    /// </summary>
    public enum AppInsightsAnalyticsErrorStateStrategy
    {
        ByVersion,
        ByDeploymentDate
    }
}

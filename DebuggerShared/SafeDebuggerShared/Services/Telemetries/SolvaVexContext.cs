namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>Where in SolvaVex a telemetry action happened.</summary>
    public enum SolvaVexContext
    {
        None,
        Visualizer
    }
}

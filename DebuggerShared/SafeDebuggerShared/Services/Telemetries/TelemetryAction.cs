namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>What the user did, as reported to telemetry.</summary>
    public enum TelemetryAction
    {
        ShowCreateDumpWindow
    }
}

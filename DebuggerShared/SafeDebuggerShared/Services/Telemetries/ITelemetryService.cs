using DebuggerShared.Visualizer.Factory;
namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>A sink that telemetry actions are handed to.</summary>
    public interface ITelemetryService
    {
        void TrackAction(TelemetryAction action, SolvaVexContext context);
    }
}

using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Common.Services;

namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>Writes telemetry actions to SolvaVex's log.</summary>
    public class LogTelemetryService : ITelemetryService
    {
        public void TrackAction(TelemetryAction action, SolvaVexContext context)
        {
            Logger.SolvaVex.Info("Telemetry: " + action + " in " + context);
        }
    }
}

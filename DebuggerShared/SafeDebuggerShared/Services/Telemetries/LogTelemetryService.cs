using System.Collections.Generic;
using System.Linq;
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

        public void TrackAction(TelemetryAction action, IDictionary<string, string> properties)
        {
            Logger.SolvaVex.Info("Telemetry: " + action + " (" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + ")");
        }
    }
}

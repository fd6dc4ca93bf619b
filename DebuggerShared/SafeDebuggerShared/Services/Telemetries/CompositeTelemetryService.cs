using DebuggerShared.Visualizer.Factory;
using System.Collections.Generic;

namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>Hands each telemetry action to every registered sink (the log).</summary>
    public class CompositeTelemetryService : ITelemetryService
    {
        public static CompositeTelemetryService Instance { get; } = new CompositeTelemetryService();

        private readonly List<ITelemetryService> _services = new List<ITelemetryService> { new LogTelemetryService() };

        public void TrackAction(TelemetryAction action, SolvaVexContext context = SolvaVexContext.None)
        {
            foreach (var service in _services)
            {
                service.TrackAction(action, context);
            }
        }

        public void TrackAction(TelemetryAction action, IDictionary<string, string> properties)
        {
            foreach (var service in _services)
            {
                service.TrackAction(action, properties);
            }
        }
    }
}

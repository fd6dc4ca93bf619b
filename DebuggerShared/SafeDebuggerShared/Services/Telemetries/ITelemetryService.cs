using System.Collections.Generic;
using DebuggerShared.Visualizer.Factory;
namespace SafeDebuggerShared.Services.Telemetries
{
    /// <summary>A sink that telemetry actions are handed to.</summary>
    public interface ITelemetryService
    {
        void TrackAction(TelemetryAction action, SolvaVexContext context);

        /// <summary>An action with the details that go with it (an exit code, the property that failed).</summary>
        void TrackAction(TelemetryAction action, IDictionary<string, string> properties);
    }
}

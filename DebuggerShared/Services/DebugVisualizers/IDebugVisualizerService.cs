using System.Collections.Generic;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Services.DebugVisualizers
{
    /// <summary>Finds the debugger visualizers that can show a value.</summary>
    public interface IDebugVisualizerService
    {
        IEnumerable<DebuggerVisualization> GetVisualizers(IDataValue value);
    }
}

using System.Collections.Generic;

namespace DebuggerShared.Services.DebugVisualizers
{
    /// <summary>A value that knows the debugger visualizers it can be shown with.</summary>
    public interface ISupportsVisualizers
    {
        IEnumerable<DebuggerVisualization> GetVisualizerInfos();
    }
}

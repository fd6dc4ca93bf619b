using System.Collections.Generic;
using System.Linq;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Services.DebugVisualizers
{
    /// <summary>The debugger visualizers a watch value can be shown with (the value's own list, where it keeps one).</summary>
    public class DebuggerVisualizationSource
    {
        private readonly IList<DebuggerVisualization> _visualizers;

        public DebuggerVisualizationSource(IDataValue value)
        {
            _visualizers = (value as ISupportsVisualizers)?.GetVisualizerInfos().ToList() ?? new List<DebuggerVisualization>();
        }

        public bool HasVisualizers => _visualizers.Count > 0;
    }
}

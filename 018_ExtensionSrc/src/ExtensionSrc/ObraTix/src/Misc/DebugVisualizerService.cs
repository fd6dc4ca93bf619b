/*
 * Returns the debugger visualizers a data value advertises. Values implementing
 * ISupportsVisualizers supply their own list; any other value, including null, yields an empty
 * sequence rather than null.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Helpers;
using DebuggerShared.Services.DebugVisualizers;
using SolvaVex.Infrastructure.DataValues;

namespace Visualizer2010.Misc
{
    [Export(typeof(IDebugVisualizerService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DebugVisualizerService : IDebugVisualizerService
    {
        public IEnumerable<DebuggerVisualization> GetVisualizers(IDataValue value)
        {
            if (value is ISupportsVisualizers visualizableValue)
            {
                return visualizableValue.GetVisualizerInfos();
            }

            return Enumerable.Empty<DebuggerVisualization>();
        }
    }
}

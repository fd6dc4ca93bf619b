using System.Collections.Generic;

namespace DebuggerShared.Hud
{
    /// <summary>Draws a kind of HUD element into the editor for each target it is given, and takes it away again.</summary>
    public interface IHudVisualization
    {
        void Visualize(IEnumerable<VisualizationTarget> targets);

        void Clear(IEnumerable<VisualizationTarget> targets);

        void ClearAll();
    }
}

using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    /// <summary>The part data tip of a LINQ operator: the items it consumed or produced, in a watch tree.</summary>
    public class FluentPartDataTipWindow : WatchTreePartDataTipWindow
    {
    }
}

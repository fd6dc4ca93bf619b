namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    /// <summary>The part data tip of Predict's loops and branches: their values in a watch tree.</summary>
    public class PredictPartDataTipWindow : WatchTreePartDataTipWindow
    {
    }
}

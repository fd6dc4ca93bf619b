namespace SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip
{
    /// <summary>Which iterations the data tip of an if lists: all of them, or those that took its true or its false branch.</summary>
    public enum BoolValuesDisplayEnum
    {
        All,
        Trues,
        Falses
    }
}

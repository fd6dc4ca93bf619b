namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    /// <summary>What an expression view model shows.</summary>
    public enum ExpressionViewModelType
    {
        /// <summary>A value of the statement the debugger is stopped at.</summary>
        Statement,
        /// <summary>Predict's values of an expression over the iterations of a loop.</summary>
        PredictLoop
    }
}

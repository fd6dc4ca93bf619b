namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>How the results window came to another operator: picked, or one step forward or back in the query.</summary>
    public enum FluentResultNavigationType
    {
        Selection,
        MoveNext,
        MovePrevious
    }
}

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>Which of the results window's trees show a selected operator's items.</summary>
    public enum FluentExpressionResultDisplayType
    {
        /// <summary>Nothing to show.</summary>
        Empty,

        /// <summary>The items the operator consumed only (a terminating operator such as Count).</summary>
        Source,

        /// <summary>The items consumed and the items produced.</summary>
        SourceWithResults,

        /// <summary>The items consumed and the one item produced (First, Any…).</summary>
        SourceWithOneResults,

        /// <summary>The items consumed and the same items produced in another order (OrderBy…).</summary>
        OrderedSourceWithResults,

        /// <summary>The items consumed, what the lambda made of each, and the items produced.</summary>
        SourceProjectionAndResults
    }
}

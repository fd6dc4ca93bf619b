namespace DebuggerShared.Roslyn
{
    /// <summary>How strictly <see cref="SideEffectAnalyzer"/> judges an expression.</summary>
    public class SideEffectAnalysisOptions
    {
        /// <summary>Whether reading a property counts as a side effect (a getter runs code).</summary>
        public bool PropertyReadIsSideEffect { get; set; } = true;
    }
}

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>Tells whether an expression can be evaluated at the tracepoint being edited.</summary>
    public interface ITracepointLexicalScopeAnalyzer
    {
        bool IsExpressionInScope(string expressionText);
    }
}

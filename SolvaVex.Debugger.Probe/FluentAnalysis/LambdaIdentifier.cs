namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// A column of the flow graph: the nodes of one operator's lambda (or of what the operator consumed or produced).
    /// </summary>
    public struct LambdaIdentifier
    {
        public int OperationIndex { get; set; }
        public int LambdaIndex { get; set; }
    }
}

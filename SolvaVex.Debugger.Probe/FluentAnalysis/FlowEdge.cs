namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>An item going from one node to the next (into a lambda, or out of an operator).</summary>
    public class FlowEdge
    {
        public FlowEdge(int index, FlowNode source, FlowNode target)
        {
            Index = index;
            Source = source;
            Target = target;
        }

        public int Index { get; }
        public FlowNode Source { get; }
        public FlowNode Target { get; }
    }
}

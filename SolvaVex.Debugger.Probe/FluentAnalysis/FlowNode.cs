namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// One item seen by an operator of the query: consumed by its lambda or produced by it.
    /// <see cref="Index"/> counts the nodes of the whole graph in the order they were recorded.
    /// </summary>
    public class FlowNode
    {
        public FlowNode(int index, int operatorIndex, int lambdaIndex, bool realNode)
        {
            Index = index;
            OperatorIndex = operatorIndex;
            LambdaIndex = lambdaIndex;
            RealNode = realNode;
        }

        public int Index { get; }
        public int OperatorIndex { get; }
        public int LambdaIndex { get; }

        /// <summary>False for the node that stands for the whole query's result (it holds no item of an operator).</summary>
        public bool RealNode { get; }
    }
}

using DebuggerShared.Visualizer.FluentAnalysis;

namespace P_F_A
{
    /// <summary>
    /// The items of a wrapped operator, as the next operator reads them: after each item, <see cref="CurrentNode"/> is
    /// the node that recorded it, so the next operator joins its own nodes to it.
    /// </summary>
    internal abstract class FlowSequence
    {
        protected FlowSequence(int operatorIndex)
        {
            OperatorIndex = operatorIndex;
        }

        public int OperatorIndex { get; }
        public FlowNode CurrentNode { get; set; }
    }
}

using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>
    /// A line the LINQ results window draws between a node of one watch tree and a node of the next (an item an operator
    /// consumed and the item it produced), with each node's index among the root's children.
    /// </summary>
    public class WatchTreeNodesConnection
    {
        public WatchTreeNodesConnection(WatchTreeNode leftNode, int leftNodeIndex, WatchTreeNode rightNode, int rightNodeIndex, bool selected, bool highlighted)
        {
            LeftNode = leftNode;
            LeftNodeIndex = leftNodeIndex;
            RightNode = rightNode;
            RightNodeIndex = rightNodeIndex;
            Selected = selected;
            Highlighted = highlighted;
        }

        public WatchTreeNode LeftNode { get; }

        public int LeftNodeIndex { get; }

        public WatchTreeNode RightNode { get; }

        public int RightNodeIndex { get; }

        public bool Selected { get; }

        public bool Highlighted { get; }
    }
}

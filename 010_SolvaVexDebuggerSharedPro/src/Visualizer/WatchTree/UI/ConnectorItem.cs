using System.Windows;

namespace SolvaVex.DebuggerSharedPro.UI
{
    /// <summary>
    /// A connector line as <see cref="TwoGenericWatchControlConnector"/> draws it on its canvas: its two ends, whether its
    /// connection is selected or highlighted, and whether each end reaches its node (an end cut at the canvas edge does not).
    /// </summary>
    public class ConnectorItem
    {
        public ConnectorItem(Point start, Point end, bool selected, bool highlighted, bool startReachesNode, bool endReachesNode)
        {
            Start = start;
            End = end;
            Selected = selected;
            Highlighted = highlighted;
            StartReachesNode = startReachesNode;
            EndReachesNode = endReachesNode;
        }

        public Point Start { get; }

        public Point End { get; }

        public bool Selected { get; }

        public bool Highlighted { get; }

        public bool StartReachesNode { get; }

        public bool EndReachesNode { get; }
    }
}

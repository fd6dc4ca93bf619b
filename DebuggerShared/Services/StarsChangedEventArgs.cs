using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace DebuggerShared.Services
{
    /// <summary>A member (by its path) was starred or unstarred, starting from the tree the user did it in.</summary>
    public class StarsChangedEventArgs : System.EventArgs
    {
        public StarsChangedEventArgs(ObjectPath expression, bool newStarStatus, WatchTree originatingTree)
        {
            Expression = expression;
            NewStarStatus = newStarStatus;
            OriginatingTree = originatingTree;
        }

        public ObjectPath Expression { get; }

        public bool NewStarStatus { get; }

        public WatchTree OriginatingTree { get; }
    }
}

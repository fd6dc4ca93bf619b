/*
 * Holds the key under which a text view keeps its expression tree node.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
    public class QuickWatchEditorConsts
    {
        public static readonly string NodeKey = "CustomExpressionNode";
    }
}

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // How a watch node's name is coloured: plain, a custom expression, or (compare mode) whether it or its children differ.
    public enum TreeNodeTextState
    {
        Regular,
        CustomExpression,
        HasDifference,
        UnknownDifference
    }
}

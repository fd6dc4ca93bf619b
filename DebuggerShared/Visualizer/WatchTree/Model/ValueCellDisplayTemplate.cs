namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // Which template the watch tree's value cell uses.
    public enum ValueCellDisplayTemplate
    {
        Regular,
        CompareWithInlineDiff,
        BooleanRedXGreenV
    }
}

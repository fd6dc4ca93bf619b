namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    /// <summary>Where a value offered for comparison comes from.</summary>
    public enum ComparisonCandidateType
    {
        Expression,
        Local,
        Field,
        Property,
        Saved,
        SavedValue,
        LeftSide,
        GeneralSubjectChild
    }
}

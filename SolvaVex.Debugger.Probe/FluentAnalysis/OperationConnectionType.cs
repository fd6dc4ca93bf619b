namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// How the items an operator consumed connect to the items it produced.
    /// </summary>
    public enum OperationConnectionType
    {
        Independent,
        LeftToRightItemToItem,
        LeftToRightItemToCollection,
        LeftToRightCollectionToItem,
        LeftToRightItemToGroup,
        LeftToRightUngrouped
    }
}

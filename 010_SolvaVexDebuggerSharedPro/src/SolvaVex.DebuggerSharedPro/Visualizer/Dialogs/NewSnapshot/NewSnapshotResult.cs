/*
 * The choices for a new snapshot: add it to an existing session or start a new one.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot
{
    public enum NewSnapshotResult
    {
        AddToExistingSession,
        NewSession
    }
}

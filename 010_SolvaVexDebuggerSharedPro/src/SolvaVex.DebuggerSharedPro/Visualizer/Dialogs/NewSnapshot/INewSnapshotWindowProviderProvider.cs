/*
 * Shows the new-snapshot window, which may return null instead of a choice.
 */
using DebuggerShared.Visualizer;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot
{
    public interface INewSnapshotWindowProviderProvider
    {
        NewSnapshotResult? ShowNewSnapshotWindow();
    }
}

using SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot;
using Xunit;

namespace SolvaVex.Tests.Share
{
    public class NewSnapshotViewModelTests
    {
        [Fact]
        public void SharingAgainAddsToTheSessionOrStartsOneAsChosenAndNothingWhenCancelled()
        {
            NewSnapshotResult? closedWith = NewSnapshotResult.NewSession;
            var dialog = new NewSnapshotViewModel();
            dialog.CloseRequested += result => closedWith = result;

            Assert.Null(dialog.Result); // closed by its window's close button

            dialog.ContinueCommand.Execute(null);
            Assert.Equal(NewSnapshotResult.AddToExistingSession, closedWith);

            dialog.AddSnapshotToExistingSession = false;
            dialog.CreateNewSession = true;
            dialog.ContinueCommand.Execute(null);
            Assert.Equal(NewSnapshotResult.NewSession, closedWith);

            dialog.CancelCommand.Execute(null);
            Assert.Null(closedWith);
        }
    }
}

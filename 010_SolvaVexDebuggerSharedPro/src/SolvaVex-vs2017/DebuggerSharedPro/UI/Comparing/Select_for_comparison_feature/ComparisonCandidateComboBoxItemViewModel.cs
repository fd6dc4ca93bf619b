/*
 * Represents a comparison candidate in a combo box, where only saved candidates can be removed.
 * Removal deletes the saved value by this item's Name from SavedSnapshotsManager and ignores the
 * argument passed in.
 */
using DebuggerShared.Commands.Compare;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
  public class ComparisonCandidateComboBoxItemViewModel : CodeEditorComboBoxItemViewModel
  {
    private readonly SavedSnapshotsManager _savedSnapshotsManager;

    public ComparisonCandidateComboBoxItemViewModel(SavedSnapshotsManager savedSnapshotsManager)
    {
      _savedSnapshotsManager = savedSnapshotsManager;
    }

    protected override bool CanRemove(object o)
    {
      return ComparisonCandidateType == ComparisonCandidateType.Saved;
    }

    protected override void RemoveSavedValue(object o)
    {
      _savedSnapshotsManager.RemoveValue(Name);
    }
  }
}

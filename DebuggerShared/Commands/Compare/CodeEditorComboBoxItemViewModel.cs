using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Compare
{
    /// <summary>
    /// An item of a code editor's drop-down list of candidates: its name and where it comes from; the items that can be
    /// removed from the list (a saved snapshot) offer <see cref="RemoveCommand"/>.
    /// </summary>
    public abstract class CodeEditorComboBoxItemViewModel : ObservableObject
    {
        protected CodeEditorComboBoxItemViewModel()
        {
            RemoveCommand = new RelayCommand(RemoveSavedValue, CanRemove);
        }

        public string Name { get; set; }

        public ComparisonCandidateType ComparisonCandidateType { get; set; }

        public ICommand RemoveCommand { get; }

        protected abstract bool CanRemove(object o);

        protected abstract void RemoveSavedValue(object o);

        public override string ToString() => Name;
    }
}

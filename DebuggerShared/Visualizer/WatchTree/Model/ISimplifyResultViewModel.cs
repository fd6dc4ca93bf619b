using System.Collections.ObjectModel;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>A value cell's view model as a result view shows it: its text, and the pieces it is made of.</summary>
    public interface ISimplifyResultViewModel
    {
        string ObjectText { get; }

        ObservableCollection<NameValuePair> ValuesToPresent { get; }
    }
}

using System.Collections.Specialized;
using System.Windows.Controls;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Pinned.Control
{
    /// <summary>
    /// The values pinned to the code (a <see cref="PinnedViewModel"/>): a watch control per pinned value, beside a close
    /// button that removes them. It shows the view model's values again when they change or a refresh is asked for, and
    /// greys them once the debugging session has ended.
    /// </summary>
    public class PinnedControl : ReusablePinnedControl
    {
        private readonly PinnedViewModel _viewModel;
        private readonly StackPanel _values = new StackPanel { Orientation = Orientation.Vertical };

        public PinnedControl(PinnedViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            ActionButtons.Children.Add(new Button { Content = "\u2715", Command = viewModel.CloseCommand, ToolTip = "Unpin" });
            Content = _values;
            viewModel.Values.CollectionChanged += OnValuesChanged;
            ShowValues();
        }

        /// <summary>The pinned values changed (the debugger stopped again): shows them anew.</summary>
        public void NotifyRefreshRequired()
        {
            IsEnabled = true;
            ShowValues();
        }

        /// <summary>The debugged program is gone: its values stay, greyed, as they were last.</summary>
        public void OnDebuggingSessionEnded()
        {
            IsEnabled = false;
        }

        private void OnValuesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowValues();
        }

        private void ShowValues()
        {
            _values.Children.Clear();
            foreach (var value in _viewModel.Values)
            {
                _values.Children.Add(new GenericWatchControl { VariablesToShow = value });
            }
        }
    }
}

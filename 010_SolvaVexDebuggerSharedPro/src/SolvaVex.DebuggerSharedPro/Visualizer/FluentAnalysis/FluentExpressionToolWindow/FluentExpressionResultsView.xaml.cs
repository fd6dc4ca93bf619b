using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>
    /// The LINQ results tool window (its GUID is the window's persistence slot): the selected operator's breadcrumbs and
    /// the items it consumed, what its lambda made of them, and what it produced, in three trees. Selecting an item tells
    /// the <see cref="FluentExpressionResultsViewModel"/> (its data context), which selects the items it is connected to.
    /// </summary>
    [Guid("751B886F-35B4-4F6A-855F-E0FB1D7E1FB2")]
    public partial class FluentExpressionResultsView : UserControl
    {
        public FluentExpressionResultsView()
        {
            InitializeComponent();
            OnNodeSelected(SourceTree, vm => vm.SourceNodeSelectedCommand);
            OnNodeSelected(ProjectionTree, vm => vm.ProjectioNodeSelectedCommand);
            OnNodeSelected(DestinationTree, vm => vm.DestinationNodeSelectedCommand);
        }

        private void OnNodeSelected(FluentGenericWatchControl watchControl, Func<FluentExpressionResultsViewModel, ICommand> command)
        {
            watchControl.Tree.SelectedItemChanged += (sender, e) =>
            {
                if (DataContext is FluentExpressionResultsViewModel viewModel && e.NewValue != null)
                {
                    command(viewModel).Execute(e.NewValue);
                }
            };
        }
    }
}

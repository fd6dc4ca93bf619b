using System.Windows.Controls;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The quick watch window: the expression and its values in the watch tree.
    /// </summary>
    public partial class QuickWatchWindow : SolvaVexDialogWindow
    {
        public QuickWatchWindow(QuickWatchViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            if (viewModel.ExpandFirstLevel)
            {
                WatchControl.Tree.ItemContainerGenerator.StatusChanged += (sender, args) =>
                {
                    foreach (var item in WatchControl.Tree.Items)
                    {
                        if (WatchControl.Tree.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                        {
                            container.IsExpanded = true;
                        }
                    }
                };
            }
        }
    }
}

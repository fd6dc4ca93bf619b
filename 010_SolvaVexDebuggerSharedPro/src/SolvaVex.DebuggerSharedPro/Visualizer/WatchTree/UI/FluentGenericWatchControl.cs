using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvaVex.DebuggerSharedPro.Search;
using WatchTreeModel = SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model.WatchTree;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The watch control of the LINQ analysis' results and part data tips: the watch tree's control, which the LINQ views
    /// (the results window, the part data tip, their connector) tell apart by its type, with a search box above the tree.
    /// </summary>
    public class FluentGenericWatchControl : GenericWatchControl
    {
        public FluentGenericWatchControl()
        {
            var tree = (UIElement)Content;
            Content = null;
            txtSearchBox = new IntelliSearchBox();
            DockPanel.SetDock(txtSearchBox, Dock.Top);
            Content = new DockPanel { Children = { txtSearchBox, tree } };
        }

        /// <summary>The search box above the tree (a part data tip puts the keyboard focus in it).</summary>
        internal TextBox txtSearchBox { get; }

        /// <summary>The tree of the values.</summary>
        internal TreeView _Tree => Tree;

        /// <summary>The watch tree the control shows (its data context).</summary>
        public WatchTreeModel Model => DataContext as WatchTreeModel;

        public bool IsInSearchMode => Model?.IsInSearchMode ?? false;

        /// <summary>Puts the keyboard focus on the selected value, or else on the tree.</summary>
        public void PutFocusInsideTree()
        {
            var selected = Tree.SelectedItem == null ? null : FindContainer(Tree, Tree.SelectedItem);
            Keyboard.Focus(selected ?? (IInputElement)Tree);
        }

        private static TreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
            {
                return container;
            }
            foreach (object child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childContainer &&
                    FindContainer(childContainer, item) is TreeViewItem found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Helpers;
using SolvaVex.DebuggerSharedPro.Search;
using WatchTreeModel = SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model.WatchTree;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The watch control of the LINQ analysis' results and part data tips: the watch tree's control, which the LINQ views
    /// (the results window, the part data tip, their connector) tell apart by its type, with a search box above the tree:
    /// Enter searches the values' members (the <see cref="ISearchOrchestrator"/>), again steps to the next result (with
    /// Shift the previous one), Escape leaves the search.
    /// </summary>
    public class FluentGenericWatchControl : GenericWatchControl
    {
        public FluentGenericWatchControl()
        {
            var tree = (UIElement)Content;
            Content = null;
            var searchBox = new IntelliSearchBox();
            txtSearchBox = searchBox;
            DockPanel.SetDock(txtSearchBox, Dock.Top);
            Content = new DockPanel { Children = { txtSearchBox, tree } };
            txtSearchBox.KeyDown += (sender, e) => OnSearchBoxKeyDown(searchBox, e);
            var descriptor = DependencyPropertyDescriptor.FromProperty(IntelliSearchBox.SearchIndexProperty, typeof(IntelliSearchBox));
            EventHandler onSearchIndexChanged = (sender, e) => _search?.UpdateSearchIndex(searchBox.SearchIndex, 0);
            Loaded += (sender, e) => { descriptor.RemoveValueChanged(searchBox, onSearchIndexChanged); descriptor.AddValueChanged(searchBox, onSearchIndexChanged); };
            Unloaded += (sender, e) => descriptor.RemoveValueChanged(searchBox, onSearchIndexChanged);
        }

        private ISearchOrchestrator _search;
        private string _searchedText;

        private void OnSearchBoxKeyDown(IntelliSearchBox searchBox, KeyEventArgs e)
        {
            if (Model == null || (e.Key != Key.Enter && e.Key != Key.Escape))
            {
                return;
            }
            e.Handled = true;
            _search = _search ?? ViewModelLocator.ResolveViewModel<ISearchOrchestrator>();
            _search.SetWatchTree(Model);
            if (e.Key == Key.Escape || string.IsNullOrEmpty(searchBox.Text))
            {
                _search.QuitSearch(false);
                _searchedText = null;
                searchBox.TotalResults = 0;
                searchBox.SearchIndex = 0;
            }
            else if (searchBox.Text == _searchedText && searchBox.TotalResults > 0)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                    _search.GoToPrevSearchItem(searchBox);
                else
                    _search.GoToNextSearchItem(searchBox);
            }
            else
            {
                _searchedText = searchBox.Text;
                _search.SearchWithSerialization(_searchedText, ElviRioSettings.Default.SearchDepth, false, _search.IsIndexed);
                searchBox.TotalResults = Model.TotalSearchResults;
                searchBox.SearchIndex = searchBox.TotalResults > 0 ? 1 : 0;
            }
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

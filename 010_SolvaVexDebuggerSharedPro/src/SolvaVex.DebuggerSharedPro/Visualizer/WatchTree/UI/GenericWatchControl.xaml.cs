using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Helpers;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The watch tree's control: the nodes of the <see cref="Model.WatchTree"/> it is given as data context, with their values.
    /// </summary>
    public partial class GenericWatchControl : UserControl
    {
        public GenericWatchControl()
        {
            InitializeComponent();
        }

        /// <summary>The values the control shows: a watch tree (from MEF, unless it has one) is made to present them.</summary>
        public IEnumerable<IDataValue> VariablesToShow
        {
            get => (DataContext as Model.WatchTree)?.ItemsBeingCompared ?? Enumerable.Empty<IDataValue>();
            set
            {
                var tree = DataContext as Model.WatchTree ?? ViewModelLocator.ResolveViewModel<Model.WatchTree>();
                tree.SetVariablesBeingPresented(value.ToArray());
                DataContext = tree;
            }
        }

        // The pin of a node pins or unpins its value.
        private void OnPinClicked(object sender, RoutedEventArgs e)
        {
            var node = (Model.WatchTreeNode)((FrameworkElement)sender).DataContext;
            node.Tree.PinOrUnpinCommand.Execute(node.GetContextData());
        }

        /// <summary>Leaves the tree's search mode and clears the filters of the collections it shows.</summary>
        public void CancelSearchAndDifferencesFilter()
        {
            if (!(DataContext is Model.WatchTree tree))
            {
                return;
            }
            tree.IsInSearchMode = false;
            foreach (var node in tree.Root.Children.Where(node => node.IsCollectionFilterOn))
            {
                node.ClearFilter();
            }
        }
    }
}

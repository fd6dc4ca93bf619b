// Stands in for Aga.Controls' WPF TreeListView (Aga.Controls.Tree, not served): the tree list is a ListView whose
// items are the visible TreeNodes, each shown in a TreeListItem; its Model is the object whose tree it shows.
using System.Windows;
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeList : ListView
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(object), typeof(TreeList), new PropertyMetadata(null));

        /// <summary>The model whose nodes the list's rows show (their <see cref="TreeNode.Tag"/>s).</summary>
        public object Model
        {
            get => GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new TreeListItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListItem;
    }
}

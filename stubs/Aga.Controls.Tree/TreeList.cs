// Stands in for Aga.Controls' WPF TreeListView (Aga.Controls.Tree, not served): the tree list is a ListView whose
// items are the visible TreeNodes, each shown in a TreeListItem.
using System.Windows;
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeList : ListView
    {
        protected override DependencyObject GetContainerForItemOverride() => new TreeListItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListItem;
    }
}

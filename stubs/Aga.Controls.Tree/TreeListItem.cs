// Stands in for Aga.Controls' WPF TreeListView (Aga.Controls.Tree, not served): the row control of a TreeList.
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public class TreeListItem : ListViewItem
    {
        public TreeNode Node => DataContext as TreeNode;
    }
}

// Stands in for Aga.Controls' WPF TreeListView (Aga.Controls.Tree, not served): a row of the tree list, holding the
// model object it shows (Tag), its parent row and child rows.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aga.Controls.Tree
{
    public class TreeNode
    {
        public TreeNode(TreeNode parent, object tag)
        {
            Parent = parent;
            Tag = tag;
            Children = new ObservableCollection<TreeNode>();
            parent?.Children.Add(this);
        }

        public object Tag { get; }

        public TreeNode Parent { get; }

        public ObservableCollection<TreeNode> Children { get; }

        public bool IsExpanded { get; set; }

        /// <summary>The node's child rows.</summary>
        public IEnumerable<TreeNode> GetChildren() => Children;

        /// <summary>The node's parent, its parent's parent, and so on up to the root row.</summary>
        public IEnumerable<TreeNode> GetParents()
        {
            for (TreeNode node = Parent; node != null; node = node.Parent)
                yield return node;
        }
    }
}

/*
 * Represents a watch-tree node below the root that reaches its value by applying an ObjectPath to
 * its parent's value. Each value is evaluated lazily from the parent for every compared object, so
 * evaluation runs down from the root. The node also drives starring, by handing star changes to
 * the tree, and inline editing of custom expressions, which saves the expression and reloads the
 * whole tree. Visibility depends on the parent's star state, so that a starred copy of a member
 * can stand in place of the plain one.
 */
using DebuggerShared;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public class ExpressionTreeNode : WatchTreeNode
  {
    private readonly bool _isStarred;

    private bool _isEditingNodeText;
    public ObjectPath PathToObject { get; private set; }

    public ExpressionTreeNode(WatchTree tree, WatchTreeNode parent, ObjectPath exp, bool isStarred = false) : base(tree, parent)
    {
      _isStarred = isStarred;
      PathToObject = exp;
      // Starts true only for a custom expression that has not yet been saved, so a new expression
      // begins in edit mode.
      _isEditingNodeText = PathToObject is CustomExpressionObjectPath cop && cop.HasntBeenSavedYet;
    }

    public int IndexWithinRoot => FindRootChildParentIndex();

    /// <summary>
    /// Climbs parents until the one whose parent is the tree root, then returns that ancestor's
    /// position among the root's children; a direct child of the root yields its own index.
    /// </summary>
    private int FindRootChildParentIndex()
    {
      WatchTreeNode current = this;
      while (!(current.Parent).Equals(Tree.Root))
        current = current.Parent;

      return Tree.Root.Children.IndexOf((ExpressionTreeNode)current);
    }

    protected override IDataValue CreateValueFor(IDataValue objectBeingCompared)
    {
      // The parent is resolved first, so for a node three levels down the path is applied to the
      // value its parent evaluated from the root.
      var parentValue = _parent.GetValueFor(objectBeingCompared);
      // The tree's side-effect flag is what is passed as the path's ask-permission argument.
      var value = PathToObject.EvaluateFor(parentValue, _tree.RootExpressionHasSideEffects);
      Guard.Assert(value != null, "CreateValueFor cannot return null.");
      return value;
    }

    /// <summary>
    /// Hidden when the parent is hidden, or when this node is not starred and the parent reports a
    /// starred node with this path's star ID.
    /// </summary>
    public override bool NodeShouldBeInvisible =>
      _parent.NodeShouldBeInvisible || !_isStarred && _parent.HasStarredNode(PathToObject.GetStarID());

    /// <summary>
    /// Only true for a named member (not an index such as "[2]") whose path knows its type, under a
    /// parent that isn't a type node, whose values share a base class other than object, and which
    /// isn't a special debugger member.
    /// </summary>
    [UsedImplicitly]
    public bool IsStarrable => !DebuggerNameAndValueStringParser.IsCollectionIndex(PathToObject.DisplayName)
                               && PathToObject.RelatedToType != null
                               && !_parent.NodeRepresentsType
                               && GetValuesCommonBaseClass().SpecialType != SpecialType.System_Object
                               && DebugNodeClassifier.GetSpecialMemberType(PathToObject.DisplayName) ==
                               SpecialNodeType.None;

    protected override TreeNodeTextState GetRegularNodeTextColor()
    {
      if (PathToObject is CustomExpressionObjectPath)
        return TreeNodeTextState.CustomExpression;

      return TreeNodeTextState.Regular;
    }

    public override bool IsCustomExpressionNode => PathToObject is CustomExpressionObjectPath;

    public override string GetUniqueIdentfier() => PathToObject.UniqueID;

    public bool IsEditable => PathToObject is CustomExpressionObjectPath;

    public bool IsStarred
    {
      get => _isStarred;
      set
      {
        // _isStarred is readonly, so this node's getter keeps the value given at construction; the
        // change itself is handed to the tree after the node is collapsed.
        Tree.SetIsExpanded(this, false);
        Tree.ChangeStarStatus(PathToObject, value, _tree);
      }
    }

    public bool IsEditingNodeText
    {
      get => _isEditingNodeText;
      set
      {
        _isEditingNodeText = value;
        RaisePropertyChanged(nameof(IsEditingNodeText));
      }
    }


    public override string NodeDisplayText => PathToObject.DisplayName;

    public override string NodeEditText
    {
      get => PathToObject.InternalName;
      set
      {
        // The cast throws for any path that is not a custom expression, so callers should gate on
        // IsEditable.
        var customObjectPath = (CustomExpressionObjectPath)PathToObject;
        (customObjectPath).InternalName = value.IsNullOrWhiteSpace() ? "[obj]" : value;
        // A blank or whitespace entry is stored as "[obj]"; the expression is then saved and the
        // whole tree is reloaded to re-evaluate it.
        customObjectPath.Save();
        Tree.ReloadTree();
      }
    }

    public override bool ShowMagicWandVisible =>
      base.ShowMagicWandVisible && _tree.Context != SolvaVexContext.MultiCodeDirectionOutputPane;

    public override double Opacity => 1;

    public bool RepresentsCollectionMember
    {
      // True for index-style names such as "[3]".
      get { return NodeDisplayText.StartsWith("[") && NodeDisplayText.EndsWith("]"); }
    }
  }
}

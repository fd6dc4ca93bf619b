/*
 * Top node of a watch tree, holding the values being inspected or compared directly rather than
 * deriving them from a parent. Its label depends on how many values it holds, and that label also
 * serves as its unique ID. During a comparison it dims itself when its type cannot be compared
 * with the chosen left side. ClearData drops every held value.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.WatchTree;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public class RootTreeNode : WatchTreeNode
  {
    public RootTreeNode(WatchTree tree, WatchTreeNode parent) : base(tree, parent)
    {

    }

    public override string NodeDisplayText
    {
      get
      {
        // With two or more values, the label is the name of their common base class.
        switch (_values.Length)
        {
          case 0:
            return string.Empty;
          case 1:
            var objectValue = _values[0].ObjectValue.DisplayName;
            // A single value shows its display name with the newlines removed, or an empty string
            // when it has none.
            return objectValue == null ? string.Empty : objectValue.RemoveNewLines();
          default:
            return GetValuesCommonBaseClass().Name;
        }
      }
    }

    public override string NodeEditText
    {
      get { return string.Empty; }
      set
      {
        //Not relevant 
      }
    }

    public override double Opacity
    {
      get
      {
        // Only while a comparison has a left side: the first value is tested against it and drawn
        // at 0.2 opacity when the types are not comparable; everything else stays at full opacity.
        if (Tree.ComparisonOrchestrator.LeftSide != null)
        {
          var value = Values.FirstOrDefault();
          if (value == null)
            return 1;

          if (!ComparisonCandidateFinder.AreTypesComparable(value.ObjectValue.GetConcreteType(),Tree.ComparisonOrchestrator.LeftSide.GetConcreteType()))
            return 0.2;
        }

        return 1;
      }
    }

    protected override IDataValue CreateValueFor(IDataValue objectBeingCompared)
    {
      Guard.Assert(objectBeingCompared != null, "Value cannot be null");
      // When several items are compared, each is cast to its concrete type before children
      // evaluate paths against it.
      if (Tree.ItemsBeingCompared.Count > 1)
        return objectBeingCompared.CastToConcreteType();

      return objectBeingCompared;
    }

    public override bool NodeShouldBeInvisible => false;


    /// <summary>
    /// Identity follows the displayed text, so a root whose value renders differently gets a
    /// different ID.
    /// </summary>
    public override string GetUniqueIdentfier() => NodeDisplayText;

    public override bool IsCustomExpressionNode => false;

    public void ClearData() => _values = EmptyValuesCollection;
  }
}

/*
 * Describes a child that is found by position in a parent value's member list rather than by name.
 * Evaluating it against any value returns that value's member at the stored index, or the shared
 * missing value when the index is out of range. Its unique ID is just the index, and its display
 * and star names come from the member held in the parent it was created with.
 */
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using System;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
  public class IndexedAccessObjectPath : ObjectPath
  {
    private readonly IDataValue _parentVariable;
    private readonly int _memberIndex;

    public IndexedAccessObjectPath(IDataValue parentVariable, string parentType, int memberIndex)
      : base(parentType)
    {
      _parentVariable = parentVariable;
      _memberIndex = memberIndex;
    }

    /// <summary>
    /// The display name is recomputed on each read from the parent captured at construction.
    /// </summary>
    public override string DisplayName => EvaluateFor(_parentVariable, false).DisplayName;

    public int MemberIndex => _memberIndex;

    public override string UniqueID
    {
      get { return _memberIndex.ToString(); }
      set { }
    }

    private IDataValue ExtractMember() => _parentVariable.DataMembers[_memberIndex];

    public override string InternalName
    {
      get => DisplayName;
      // The name is derived and cannot be set: assignment throws NotSupportedException.
      set => throw new NotSupportedException();
    }

    public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
    {
      // Example with index 2: a value with three members returns member [2], while one with two
      // members passes this check and falls through to the bounds test below, which returns the
      // missing value.
      if (variable.DataMembers.Count < _memberIndex || variable is MissingDataValue)
        return MissingDataValue.Instance;

      return _memberIndex < variable.DataMembers.Count ? variable.DataMembers[_memberIndex] : MissingDataValue.Instance;
    }

    public override string GetStarID() => ExtractMember().DisplayName;
  }
}

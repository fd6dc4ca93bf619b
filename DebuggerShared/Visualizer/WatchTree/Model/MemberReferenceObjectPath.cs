using System;
using System.Linq;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // A member of the parent value found by its display name (compare mode shows the members that every compared value has).
    public class MemberReferenceObjectPath : ObjectPath
    {
        private readonly string _memberName;

        public MemberReferenceObjectPath(string parentType, string memberName)
            : base(parentType)
        {
            _memberName = memberName;
        }

        public override string DisplayName => _memberName;

        public override string UniqueID
        {
            get { return _memberName; }
            set { }
        }

        public override string InternalName
        {
            get => _memberName;
            set => throw new NotSupportedException();
        }

        public override IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions)
        {
            if (variable is MissingDataValue)
                return MissingDataValue.Instance;

            return variable.DataMembers.FirstOrDefault(m => m.DisplayName == _memberName) ?? MissingDataValue.Instance;
        }
    }
}

using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // The way from a value to one of the values shown under it in the watch tree (a member, an indexed child or a
    // custom expression), kept per type: starred members and custom expressions are saved under RelatedToType.
    public abstract class ObjectPath
    {
        protected ObjectPath(string relatedToType)
        {
            RelatedToType = relatedToType;
        }

        // The fully qualified metadata name of the type whose values this path applies to.
        public string RelatedToType { get; private set; }

        public abstract string DisplayName { get; }

        public abstract string UniqueID { get; set; }

        public abstract string InternalName { get; set; }

        public abstract IDataValue EvaluateFor(IDataValue variable, bool askUserPermissionForCustomExpressions);

        public virtual string GetStarID() => UniqueID;

        // A path of a type applies to that type and to every type derived from it.
        public bool AppliesTo(ITypeSymbol type)
        {
            return RelatedToType != null && type != null &&
                          type.GetInheritanceHierarchy().Any(t => t.GetFullyQualifiedMetadataName() == RelatedToType);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ObjectPath;
            return other != null && other.GetType() == GetType() && other.RelatedToType == RelatedToType && other.GetStarID() == GetStarID();
        }

        public override int GetHashCode()
        {
            return (RelatedToType ?? string.Empty).GetHashCode() ^ (GetStarID() ?? string.Empty).GetHashCode();
        }
    }
}

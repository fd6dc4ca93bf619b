using System;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class SerializeValueRequest : IEquatable<SerializeValueRequest>
    {
        public SerializeValueRequest(string expression, string internalName, int objectGraphDepth, string displayName)
        {
            Expression = expression;
            InternalName = internalName;
            ObjectGraphDepth = objectGraphDepth;
            DisplayName = displayName;
        }

        public string Expression { get; }

        public string InternalName { get; }

        public int ObjectGraphDepth { get; }

        public string DisplayName { get; }

        public bool Equals(SerializeValueRequest other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            return string.Equals(Expression, other.Expression) && string.Equals(InternalName, other.InternalName) &&
                   ObjectGraphDepth == other.ObjectGraphDepth && string.Equals(DisplayName, other.DisplayName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SerializeValueRequest);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Expression != null ? Expression.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (InternalName != null ? InternalName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ObjectGraphDepth;
                return (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
            }
        }
    }
}

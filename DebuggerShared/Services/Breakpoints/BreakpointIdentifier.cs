using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    /// <summary>Names one SolvaVex breakpoint: the marker of the manager that owns it (its tag) and a GUID.</summary>
    [DataContract]
    public sealed class BreakpointIdentifier : IEquatable<BreakpointIdentifier>
    {
        public BreakpointIdentifier([NotNull] string marker, Guid guid)
        {
            Marker = marker ?? throw new ArgumentNullException(nameof(marker));
            Guid = guid;
        }

        [DataMember]
        public string Marker { get; private set; }

        [DataMember]
        public Guid Guid { get; private set; }

        public bool Equals(BreakpointIdentifier other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(Marker, other.Marker) && Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj) => Equals(obj as BreakpointIdentifier);

        public override int GetHashCode() => (Marker.GetHashCode() * 397) ^ Guid.GetHashCode();

        public static bool operator ==(BreakpointIdentifier left, BreakpointIdentifier right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(BreakpointIdentifier left, BreakpointIdentifier right) => !(left == right);

        public override string ToString() => $"{Marker}:{Guid}";
    }
}

using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    /// <summary>Where a breakpoint is set, as the debugger knows it (a file line or a function).</summary>
    [DataContract]
    public abstract class BreakpointLocation
    {
        public static bool operator ==(BreakpointLocation left, BreakpointLocation right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(BreakpointLocation left, BreakpointLocation right) => !(left == right);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => base.GetHashCode();
    }
}

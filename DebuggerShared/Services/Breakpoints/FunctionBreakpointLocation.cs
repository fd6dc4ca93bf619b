using System;
using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    /// <summary>A breakpoint set on a function by name (e.g. <c>Ns.Type.set_Property</c>), at a line and column offset in it.</summary>
    [DataContract]
    public sealed class FunctionBreakpointLocation : BreakpointLocation, IEquatable<FunctionBreakpointLocation>
    {
        public FunctionBreakpointLocation(string functionName, int functionLineOffset, int functionColumnOffset)
        {
            FunctionName = functionName;
            FunctionLineOffset = functionLineOffset;
            FunctionColumnOffset = functionColumnOffset;
        }

        [DataMember]
        public string FunctionName { get; private set; }

        [DataMember]
        public int FunctionLineOffset { get; private set; }

        [DataMember]
        public int FunctionColumnOffset { get; private set; }

        public bool Equals(FunctionBreakpointLocation other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(FunctionName, other.FunctionName) && FunctionLineOffset == other.FunctionLineOffset && FunctionColumnOffset == other.FunctionColumnOffset;
        }

        public override bool Equals(object obj) => Equals(obj as FunctionBreakpointLocation);

        public override int GetHashCode() => ((FunctionName?.GetHashCode() ?? 0) * 397 ^ FunctionLineOffset) * 397 ^ FunctionColumnOffset;

        public override string ToString() => $"{FunctionName}({FunctionLineOffset},{FunctionColumnOffset})";
    }
}

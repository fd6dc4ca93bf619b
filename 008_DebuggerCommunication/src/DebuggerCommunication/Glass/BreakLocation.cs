/*
 * An immutable pair of file name and line number with value equality: Equals, the == and !=
 * operators and GetHashCode all use the same two fields, so instances can serve as dictionary
 * keys. Empty is a shared placeholder.
 */
using System;
using _CodeGeneration.Bridge;

namespace SolvaVex.CloudDebugger.Protocol.Glass
{
    [GenRecord]
    public class BreakLocation : IEquatable<BreakLocation>
    {
        public bool Equals(BreakLocation other)
        {
            if ((object)other == null) return false;
            // Comparison is ordinal and case-sensitive, so "a.cs" and "A.cs" differ; a null
            // FileName on this instance throws.
            if (FileName.Equals(other.FileName))
            {
                return LineNumber.Equals(other.LineNumber);
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // For ("a.cs", 5) the hash is (17*37 + h("a.cs"))*37 + 5, wrapping silently on
                // overflow.
                int hash = 17;
                hash = hash * 37 + FileName.GetHashCode();
                hash = hash * 37 + LineNumber.GetHashCode();
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as BreakLocation;
            return (object)other != null ? Equals(other) : false;
        }

        public static bool operator ==(BreakLocation left, BreakLocation right)
        {
            // Casting to object avoids recursing into this operator; two nulls compare equal.
            if ((object)left == null)
            {
                return (object)right == null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(BreakLocation left, BreakLocation right)
        {
            if ((object)left == null)
            {
                return (object)right != null;
            }
            return !left.Equals(right);
        }

        public BreakLocation(string FileName, uint LineNumber)
        {
            this.FileName = FileName;
            this.LineNumber = LineNumber;
        }

        public string FileName { get; }

        public uint LineNumber { get; }

        public static BreakLocation Empty { get; } = new BreakLocation("Unknown location", 0);
    }
}

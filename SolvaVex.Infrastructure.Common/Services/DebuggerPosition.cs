using Microsoft.CodeAnalysis.Text;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>A position in a source file, line and column counted from 1.</summary>
    public struct DebuggerPosition
    {
        public DebuggerPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        /// <summary>The position of a Roslyn line position (counted from 0).</summary>
        public DebuggerPosition(LinePosition position) : this(position.Line + 1, position.Character + 1)
        {
        }

        public static implicit operator DebuggerPosition(LinePosition position) => new DebuggerPosition(position);

        public int Line { get; }

        public int Column { get; }

        /// <summary>No position (lines and columns are counted from 1).</summary>
        public bool IsEmpty => Line == 0 && Column == 0;

        public static bool operator ==(DebuggerPosition left, DebuggerPosition right) => left.Equals(right);

        public static bool operator !=(DebuggerPosition left, DebuggerPosition right) => !left.Equals(right);

        public override bool Equals(object obj) => obj is DebuggerPosition other && other.Line == Line && other.Column == Column;

        public override int GetHashCode() => Line * 397 ^ Column;

        public override string ToString() => "(" + Line + "," + Column + ")";
    }
}

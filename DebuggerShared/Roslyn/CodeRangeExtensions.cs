using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Roslyn
{
    /// <summary>Where syntax stands in its file, as the debugger counts (lines and columns from 1).</summary>
    public static class CodeRangeExtensions
    {
        public static DebuggerPosition GetStartLocation(this SyntaxNode node)
        {
            return new DebuggerPosition(node.GetLocation().GetLineSpan().StartLinePosition);
        }

        public static (DebuggerPosition Start, DebuggerPosition End) GetCodeRange(this SyntaxNode node)
        {
            FileLinePositionSpan span = node.GetLocation().GetLineSpan();
            return (new DebuggerPosition(span.StartLinePosition), new DebuggerPosition(span.EndLinePosition));
        }

        /// <summary>The offset in the tree's text of a debugger position, its column held inside its line.</summary>
        public static int GetPosition(this SyntaxTree syntaxTree, DebuggerPosition position)
        {
            var lines = syntaxTree.GetText().Lines;
            var line = lines[System.Math.Min(System.Math.Max(position.Line - 1, 0), lines.Count - 1)];
            return System.Math.Min(line.Start + System.Math.Max(position.Column - 1, 0), line.End);
        }

        /// <summary>The debugger position of an offset in the tree's text.</summary>
        public static DebuggerPosition GetDebuggerPosition(this SyntaxTree syntaxTree, int position)
        {
            return new DebuggerPosition(syntaxTree.GetText().Lines.GetLinePosition(position));
        }

        /// <summary>The offset in the tree's text of a line and character (counted from 0).</summary>
        public static int GetPosition(this SyntaxTree syntaxTree, Microsoft.CodeAnalysis.Text.LinePosition position)
        {
            return syntaxTree.GetText().Lines.GetPosition(position);
        }

        /// <summary>Whether the position lies in the range, its ends included.</summary>
        public static bool IsInside(this DebuggerPosition position, (DebuggerPosition Start, DebuggerPosition End) range)
        {
            return Compare(range.Start, position) <= 0 && Compare(position, range.End) <= 0;
        }

        private static int Compare(DebuggerPosition left, DebuggerPosition right)
        {
            return left.Line != right.Line ? left.Line.CompareTo(right.Line) : left.Column.CompareTo(right.Column);
        }
    }
}

using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using Microsoft.CodeAnalysis;

namespace SolvaVex.StatementVisualization
{
    /// <summary>Protocol conversions of what the debugger hands out without Roslyn's help: a value with no type symbol
    /// (rendered as the debugger renders it), a span given by debugger positions.</summary>
    public static class OzConvertAdvanced
    {
        public static OzValue ToOzValue(IDataValue value)
        {
            return OzConvert.ToOzValue(value, null);
        }

        /// <summary>The span from <paramref name="start"/> to <paramref name="end"/> (positions in the file), with its lines
        /// counted from the first line of <paramref name="container"/>.</summary>
        public static OzTextSpan ToNormalizedOzTextSpan(DebuggerPosition start, DebuggerPosition end, SyntaxNode container)
        {
            int containerStartLine = container.GetLocation().GetLineSpan().StartLinePosition.Line;
            return new OzTextSpan
            {
                Start = new OzTextPosition(start.Line - containerStartLine, start.Column),
                End = new OzTextPosition(end.Line - containerStartLine, end.Column)
            };
        }
    }
}

/*
 * Immutable pair of a semantic model and a position within it, the same two values
 * DebuggerTypeStringAnalyzer takes for binding type strings.
 */
using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Roslyn
{
    public class SemanticPosition
    {
        public SemanticPosition(SemanticModel semanticModel, int debuggerPosition)
        {
            SemanticModel = semanticModel;
            DebuggerPosition = debuggerPosition;
        }

        public SemanticModel SemanticModel { get; }
        public int DebuggerPosition { get; }
    }
}

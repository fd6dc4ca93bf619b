using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    /// <summary>A part of a condition and the value it had: shown green where true, red where false.</summary>
    public class BooleanVertex
    {
        public BooleanVertex(SyntaxNode syntaxNode, bool value)
        {
            SyntaxNode = syntaxNode;
            Value = value;
        }

        public SyntaxNode SyntaxNode { get; }

        public bool Value { get; }
    }
}

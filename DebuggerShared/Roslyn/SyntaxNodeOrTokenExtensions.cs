using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class SyntaxNodeOrTokenExtensions
    {
        /// <summary>The node as a HUD target names what it shows (a node or a token).</summary>
        public static SyntaxNodeOrToken ToSyntaxNodeOrToken(this SyntaxNode node)
        {
            return node;
        }
    }
}

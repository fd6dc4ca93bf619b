using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class AncestorsExtensions
    {
        /// <summary>The node's ancestors, innermost first, with the node itself first when <paramref name="includeSelf"/>.</summary>
        public static IEnumerable<SyntaxNode> Ancestors(this SyntaxNode node, bool includeSelf)
        {
            return includeSelf ? node.AncestorsAndSelf() : node.Ancestors();
        }
    }
}

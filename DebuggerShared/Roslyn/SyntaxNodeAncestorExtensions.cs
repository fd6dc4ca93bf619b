using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class SyntaxNodeAncestorExtensions
    {
        /// <summary>The innermost node of type <typeparamref name="T"/> that holds the node (not the node itself), or null.</summary>
        public static T GetAncestor<T>(this SyntaxNode node) where T : SyntaxNode
        {
            return node.Ancestors().OfType<T>().FirstOrDefault();
        }
    }
}

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static partial class RoslynSyntaxExtensions
    {
        /// <summary>The expression inside any parentheses around the node, as <typeparamref name="T"/> (null when it is not one).</summary>
        public static T UnwrapParenthesis<T>(this SyntaxNode node) where T : SyntaxNode
        {
            return UnwrapParenthesis(node) as T;
        }

        public static SyntaxNode UnwrapParenthesis(this SyntaxNode node)
        {
            while (node is ParenthesizedExpressionSyntax parenthesized)
            {
                node = parenthesized.Expression;
            }
            return node;
        }
    }
}

using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static partial class RoslynSyntaxExtensions
    {
        /// <summary>Whether the node is, or holds, a query expression (<c>from … select …</c>) of its own: not one inside a lambda it holds.</summary>
        public static bool IsQueryComprehensionSyntax(this SyntaxNode node)
        {
            return node.DescendantNodesAndSelf(descendIntoChildren: n => n == node || !(n is AnonymousFunctionExpressionSyntax))
                .OfType<QueryExpressionSyntax>().Any();
        }

        /// <summary>The node's first ancestor that is not a parenthesis around it.</summary>
        public static SyntaxNode FirstAncestorSkipParenthesized(this SyntaxNode node)
        {
            var parent = node.Parent;
            while (parent is ParenthesizedExpressionSyntax)
            {
                parent = parent.Parent;
            }
            return parent;
        }

        /// <summary>The first of the node and its descendants that is written as <paramref name="equivalentTo"/> (trivia aside), or null.</summary>
        public static SyntaxNode FindEquivalentNodesInDescendantsOrSelf(this SyntaxNode node, SyntaxNode equivalentTo)
        {
            return node.DescendantNodesAndSelf().FirstOrDefault(candidate => SyntaxFactory.AreEquivalent(candidate, equivalentTo));
        }
    }
}

/*
 * Widens a syntax node, or the node at a text position, to the whole expression it belongs to: a
 * member name grows to its member access, and a callee grows to the full invocation.
 * GetCompleteExpressionAt finds the node with TryFindNode and then hands it to
 * GetCompleteExpression.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class CompleteExpressionFinder
    {
        public static ExpressionSyntax GetCompleteExpression(SyntaxNode node)
        {
            if (node == null)
                return null;

            // Nearest enclosing expression; a node with no expression ancestor, such as a bare
            // statement keyword, yields null.
            var expressionNode = node.AncestorsAndSelf().OfType<ExpressionSyntax>().FirstOrDefault();
            if (expressionNode == null)
                return null;

            // Only the right-hand name grows: for `a.b`, `b` becomes `a.b` but `a` stays `a`.
            if (expressionNode is IdentifierNameSyntax &&
                expressionNode.Parent is MemberAccessExpressionSyntax &&
                expressionNode == ((MemberAccessExpressionSyntax)expressionNode.Parent).Name)
            {
                expressionNode = (MemberAccessExpressionSyntax)expressionNode.Parent;
            }

            // A callee becomes the whole call, e.g. `obj.Run` becomes `obj.Run(x)`; an argument
            // expression is not widened.
            if (expressionNode.Parent is InvocationExpressionSyntax &&
                expressionNode == ((InvocationExpressionSyntax)expressionNode.Parent).Expression)
            {
                return (InvocationExpressionSyntax)expressionNode.Parent;
            }

            return expressionNode;
        }

        public static ExpressionSyntax GetCompleteExpressionAt(SyntaxTree syntaxTree, int position)
        {
            SyntaxNode node;
            if (!(syntaxTree.GetRoot().TryFindNode(new Microsoft.CodeAnalysis.Text.TextSpan(position, 0), out node)))
                return null;

            // A position on the conditional access itself is retried one character to the right,
            // so the lookup lands on the part after the operator instead of the whole access.
            if (node is ConditionalAccessExpressionSyntax)
            {
                if (!(syntaxTree.GetRoot().TryFindNode(new Microsoft.CodeAnalysis.Text.TextSpan(position + 1, 0), out node)))
                    return null;
            }

            return GetCompleteExpression(node);
        }
    }
}

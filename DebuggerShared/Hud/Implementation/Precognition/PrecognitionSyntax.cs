using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Roslyn;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    /// <summary>
    /// What the precognition analyzers may read ahead of the debugger: an expression that reading cannot change (names,
    /// member and element accesses, literals and operators, no calls or assignments), still holding at a later point of the
    /// same code when nothing between the debugger's position and that point assigns the names it reads.
    /// </summary>
    public static class PrecognitionSyntax
    {
        public static bool IsSideEffectFree(ExpressionSyntax expression)
        {
            return !expression.DescendantNodesAndSelf().Any(n =>
                n is InvocationExpressionSyntax || n is ObjectCreationExpressionSyntax || n is AssignmentExpressionSyntax ||
                n is AnonymousFunctionExpressionSyntax || n is QueryExpressionSyntax || n is AwaitExpressionSyntax ||
                n.IsKind(SyntaxKind.PreIncrementExpression) || n.IsKind(SyntaxKind.PreDecrementExpression) ||
                n.IsKind(SyntaxKind.PostIncrementExpression) || n.IsKind(SyntaxKind.PostDecrementExpression));
        }

        /// <summary>Whether the code of <paramref name="context"/> from <paramref name="from"/> up to
        /// <paramref name="node"/> assigns none of the names <paramref name="expression"/> reads, and the node is in the
        /// context's own code (not in a lambda or local function of it).</summary>
        public static bool IsUnchangedUpTo(ExpressionSyntax expression, SyntaxNode context, int from, SyntaxNode node)
        {
            if (node.SpanStart < from || node.Ancestors().FirstOrDefault(n => n.IsExecutableContext()) != context)
            {
                return false;
            }
            HashSet<string> names = new HashSet<string>(expression.DescendantNodesAndSelf().OfType<IdentifierNameSyntax>().Select(n => n.Identifier.Text));
            return !context.DescendantNodes(n => n.SpanStart < node.SpanStart)
                .Where(n => n.SpanStart >= from && n.SpanStart < node.SpanStart)
                .Select(AssignedName)
                .Any(name => name != null && names.Contains(name));
        }

        private static string AssignedName(SyntaxNode node)
        {
            ExpressionSyntax target;
            switch (node)
            {
                case AssignmentExpressionSyntax assignment:
                    target = assignment.Left;
                    break;
                case PrefixUnaryExpressionSyntax prefix when prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression):
                    target = prefix.Operand;
                    break;
                case PostfixUnaryExpressionSyntax postfix:
                    target = postfix.Operand;
                    break;
                case ArgumentSyntax argument when !argument.RefOrOutKeyword.IsKind(SyntaxKind.None):
                    target = argument.Expression;
                    break;
                default:
                    return null;
            }
            SimpleNameSyntax name = target is MemberAccessExpressionSyntax access ? access.Name : target as SimpleNameSyntax;
            return name?.Identifier.Text;
        }
    }
}

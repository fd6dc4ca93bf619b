/*
 * Finds, from a debugger position in a syntax tree, the node whose values should be visualized.
 * GetStatement climbs from the innermost node at that position to the first enclosing
 * statement-like node. GetNodeToVisualize then narrows that node to its interesting part, such as
 * a condition, an expression or a lambda body. It yields null when nothing applies.
 */
using System;
using System.Linq;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization
{
    public static class SimplifyStatementFinder
    {
        /// <summary>
        /// Each case picks the part of the statement that carries values. Kinds accepted by
        /// CanBeVisualized but with no case, such as a field declaration, a block or a let clause,
        /// fall to Default and give null. A bare return; also gives null, because its Expression is
        /// null.
        /// </summary>
        public static SyntaxNode GetNodeToVisualize(SyntaxTree tree, int debuggerPostion)
        {
            return new SwitchOnType<SyntaxNode, SyntaxNode>(GetStatement(tree, debuggerPostion))
                .Case<IfStatementSyntax>(n => n.Condition)
                .Case<DoStatementSyntax>(n => n.Condition)
                .Case<WhileStatementSyntax>(n => n.Condition)
                .Case<CatchFilterClauseSyntax>(n => n.FilterExpression)
                .Case<SwitchStatementSyntax>(n => n.Expression)
                .Case<UsingStatementSyntax>(n => n.Expression)
                .Case<ReturnStatementSyntax>(n => n.Expression)
                .Case<ArrowExpressionClauseSyntax>(n => n.Expression)
                .Case<AnonymousMethodExpressionSyntax>(n => n.Block)
                .Case<ParenthesizedLambdaExpressionSyntax>(n => ((AnonymousFunctionExpressionSyntax)n).Body)
                .Case<SimpleLambdaExpressionSyntax>(n => ((AnonymousFunctionExpressionSyntax)n).Body)
                .Case<FromClauseSyntax>(n => n.Expression)
                .Case<SelectClauseSyntax>(n => n.Expression)
                .Case<WhereClauseSyntax>(n => n.Condition)
                .Case<VariableDeclaratorSyntax>(n => n)
                .Case<VariableDeclarationSyntax>(n => n.Variables.First())
                .Case<ExpressionStatementSyntax>(n => n.Expression)
                .Case<ThrowStatementSyntax>(n => n.Expression ?? (SyntaxNode)n)
                .Case<ForStatementSyntax>(n => HandleForStatement(n, debuggerPostion))
                .Case<ForEachStatementSyntax>(n => HandleForeachStatement(n, debuggerPostion))
                .Default(n => null);
        }

        /// <summary>
        /// Only the collection expression of a foreach is visualized, and only when the debugger
        /// position lies inside it. Otherwise the result is null.
        /// </summary>
        public static ExpressionSyntax HandleForeachStatement(ForEachStatementSyntax n, int debuggerPosition)
        {
            if (!n.Expression.Span.Contains(debuggerPosition))
                return null;
            return n.Expression;
        }

        /// <summary>
        /// FindNode returns the innermost node covering the position. The climb then keeps the
        /// first ancestor, or the node itself, that CanBeVisualized accepts, or null if none does.
        /// </summary>
        public static SyntaxNode GetStatement(SyntaxTree tree, int debuggerPostion)
        {
            return tree.GetRoot().FindNode(debuggerPostion)
                .AncestorsAndSelf()
                .FirstOrDefault(CanBeVisualized);
        }

        /// <summary>
        /// When the position is in the incrementors, the whole for statement is returned. Otherwise
        /// the child holding the position, such as the condition, is returned, and AsNode gives
        /// null when that child is a token.
        /// </summary>
        public static SyntaxNode HandleForStatement(ForStatementSyntax n, int debuggerPostion)
        {
            if (n.Incrementors.Span.Contains(debuggerPostion))
                return n;
            return n.ChildThatContainsPosition(debuggerPostion).AsNode();
        }

        /// <summary>
        /// Statements, declarations, lambdas, query clauses, select clauses, catch filters and
        /// expression-bodied arrows count as stopping points for the upward search.
        /// </summary>
        private static bool CanBeVisualized(SyntaxNode node)
        {
            return node is VariableDeclaratorSyntax || node is VariableDeclarationSyntax || node is CatchFilterClauseSyntax || node is ParenthesizedLambdaExpressionSyntax
                || node is SimpleLambdaExpressionSyntax || node is FieldDeclarationSyntax || node is SelectClauseSyntax || node is QueryClauseSyntax || node is ArrowExpressionClauseSyntax
                || node is StatementSyntax;
        }

        /// <summary>
        /// True for Count in list.Count, and false for list or for an expression whose parent is
        /// not a member access.
        /// </summary>
        public static bool IsMemberAccessMemberName(ExpressionSyntax n)
        {
            var memberAccessExpressionSyntax = n.Parent as MemberAccessExpressionSyntax;
            return memberAccessExpressionSyntax != null && n == memberAccessExpressionSyntax.Name;
        }
    }
}

/*
 * Decides which bound expressions deserve a data overlay and stores the verdict in each one's
 * IsWorthShowingDataOver flag. An expression is hidden when its value is a thrown exception, blank
 * or not-for-display. It is also hidden when it sits inside a literal return or literal
 * initializer, or when its syntactic position gives little information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaVex.Infrastructure;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization
{
	public partial class SimplifySanitizer
	{
		public void UpdateWorthShowingDataOver(IEnumerable<ExpressionWithValue> expressionWithValues)
		{
			// The flag is the negation of IsNotWorthShowingDataOver, and it is set on every item
			// passed in.
			expressionWithValues.ForEach(ev => ev.IsWorthShowingDataOver = !IsNotWorthShowingDataOver(ev));
		}

		/// <summary>
		/// Matches only the left side of a plain = assignment. For example, x in x = y is matched,
		/// but x in x += y is not.
		/// </summary>
		protected bool IsTargetOfAssignment(SyntaxNode syntaxNode)
		{
			var assigmentExpression = syntaxNode.Parent as AssignmentExpressionSyntax;
			return assigmentExpression != null && assigmentExpression.IsKind(SyntaxKind.SimpleAssignmentExpression) && assigmentExpression.Left == syntaxNode;
		}

		/// <summary>
		/// Any single matching condition hides the expression. The ancestor checks include the node
		/// itself, so a literal inside a literal return also matches.
		/// </summary>
		protected virtual bool IsNotWorthShowingDataOver(ExpressionWithValue ev)
		{
			return (
				ev.Value.RepresentsThrownException || 
				ev.Value is BlankDataValue ||
				ev.Value is NotDisplayDataValue ||
				ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveReturn) ||
				ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveAssigment) ||
				ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveVariableInitializer) ||
				IsTooShortAndLeftSideOfMemberAccess(ev.Expression) ||
				IsLeftSideOfElementAccess(ev.Expression) ||
				IsTargetOfAssignment(ev.Expression) ||
				IsBreakContinueReturnThrow(ev.Expression) ||
				IsSyntaxKindThatNotWorthToShowing(ev.Expression));
		}

		/// <summary>
		/// Matches continue, break, and the bare forms throw; and return;. A return or throw that
		/// carries an expression is not matched here.
		/// </summary>
		private static bool IsBreakContinueReturnThrow(SyntaxNode node)
		{
			if (node is ContinueStatementSyntax || node is BreakStatementSyntax)
				return true;
			var throwStatementSyntax = node as ThrowStatementSyntax;
			if (throwStatementSyntax != null && throwStatementSyntax.Expression == null)
				return true;
			var returnStatementSyntax = node as ReturnStatementSyntax;
			return returnStatementSyntax != null && returnStatementSyntax.Expression == null;
		}

		/// <summary>
		/// True for the collection part of an element access, because it starts at the same offset
		/// as the whole access. For example, arr in arr[i] is matched, but i is not.
		/// </summary>
		private static bool IsLeftSideOfElementAccess(SyntaxNode expression)
		{
			bool isElementAccessExpression = expression.Parent.IsKind(SyntaxKind.ElementAccessExpression);
			return isElementAccessExpression && expression.SpanStart == expression.Parent.SpanStart;
		}

		/// <summary>
		/// Applies to any identifier shorter than ten characters whose parent is a simple member
		/// access. In order.Total, both order (5 characters) and Total match.
		/// </summary>
		protected bool IsTooShortAndLeftSideOfMemberAccess(SyntaxNode expression)
		{
			return expression.Span.Length < 10 && expression.IsKind(SyntaxKind.IdentifierName) && expression.Parent.IsKind(SyntaxKind.SimpleMemberAccessExpression);
		}

		/// <summary>
		/// Matches statements such as return 0; where the returned expression is a literal.
		/// </summary>
		protected bool IsPrimitiveReturn(SyntaxNode syntaxNode)
		{
			var returnExpression = syntaxNode as ReturnStatementSyntax;
			return returnExpression != null && returnExpression.Expression is LiteralExpressionSyntax;
		}
		
		/// <summary>
		/// Matches declarators such as x = 5 in int x = 5; where the initializer value is a
		/// literal.
		/// </summary>
		protected bool IsPrimitiveVariableInitializer(SyntaxNode syntaxNode)
		{
			var variableDeclarator = syntaxNode as VariableDeclaratorSyntax;
			return variableDeclarator != null && variableDeclarator.Initializer != null && variableDeclarator.Initializer.Value is LiteralExpressionSyntax;
		}
	}
}

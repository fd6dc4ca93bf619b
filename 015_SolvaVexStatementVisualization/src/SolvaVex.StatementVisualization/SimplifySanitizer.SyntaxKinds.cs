using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.StatementVisualization
{
	public partial class SimplifySanitizer
	{
		// Expressions whose value the code itself already shows: literals, parentheses (the value of what they enclose), typeof
		private static readonly SyntaxKind[] SyntaxKindsNotWorthShowing =
		{
			SyntaxKind.NumericLiteralExpression,
			SyntaxKind.StringLiteralExpression,
			SyntaxKind.CharacterLiteralExpression,
			SyntaxKind.TrueLiteralExpression,
			SyntaxKind.FalseLiteralExpression,
			SyntaxKind.NullLiteralExpression,
			SyntaxKind.ParenthesizedExpression,
			SyntaxKind.TypeOfExpression
		};

		protected bool IsPrimitiveAssigment(SyntaxNode syntaxNode)
		{
			var assigmentExpression = syntaxNode as AssignmentExpressionSyntax;
			return assigmentExpression != null && assigmentExpression.IsKind(SyntaxKind.SimpleAssignmentExpression) && assigmentExpression.Right is LiteralExpressionSyntax;
		}

		protected bool IsSyntaxKindThatNotWorthToShowing(SyntaxNode syntaxNode)
		{
			return syntaxNode.IsKindOf(SyntaxKindsNotWorthShowing);
		}
	}
}

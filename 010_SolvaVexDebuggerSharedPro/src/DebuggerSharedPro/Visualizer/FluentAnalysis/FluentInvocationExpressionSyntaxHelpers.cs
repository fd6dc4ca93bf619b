/*
 * Classifies invocation syntax for fluent-chain analysis. One check asks whether an invocation
 * binds to an extension method called in instance form whose static first parameter passes
 * IsGenericIEnumerable or is named IOrderedEnumerable. Another asks whether the call's return type
 * passes that check itself or through one of its interfaces. A third climbs from an invocation,
 * past any parentheses, to the invocation that calls a member on its result. The first two resolve
 * symbols through the semantic model, so the syntax must belong to that model's tree.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
	internal static class FluentInvocationExpressionSyntaxHelpers
	{
		public static bool IsExtentionsMethodInvocation(
			this InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
		{
			// The pattern match fails, giving false, when binding yields no single symbol;
			// ReducedExtension means the call is written as xs.Where(...) rather than
			// Enumerable.Where(xs, ...).
			if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol symbol) || !symbol.IsExtensionMethod || symbol.MethodKind != MethodKind.ReducedExtension)
				return false;
			// ReducedFrom is the static form, whose parameter list still contains the receiver, so
			// its first parameter is the type the call is made on.
			var original = symbol.OriginalDefinition;
			if (original.ReducedFrom == null)
				return false;
			var firstParameter = original.ReducedFrom.Parameters.FirstOrDefault();
			if (firstParameter == null)
				return false;

			if (firstParameter.Type.IsGenericIEnumerable())
				return true;

			// Only the simple name is compared, so a type of this name from any namespace is
			// accepted.
			if (firstParameter.Type.Name == "IOrderedEnumerable")
				return true;

			return false;

		}

		public static bool IsReturnTypeImplementIEnumerableOfT(
			this InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
		{
			if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol symbol))
				return false;
			if (symbol.OriginalDefinition.ReturnType.IsGenericIEnumerable())
				return true;
			// Interfaces are searched so that a declared return type such as List<T> also
			// qualifies.
			return symbol.OriginalDefinition.ReturnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());

		}


		/// <summary>
		/// For a.Where(p).Select(q), passing the Where call walks to the member access
		/// a.Where(p).Select and then returns the Select call; for a.Where(p).Count, or for
		/// Foo(a.Where(p)), the result is null.
		/// </summary>
		public static InvocationExpressionSyntax GetParentInvocation(InvocationExpressionSyntax invocationNode)
		{
			var parent = invocationNode.Parent;
			var parenthesizedExpressionSyntax = parent as ParenthesizedExpressionSyntax;
			if (parenthesizedExpressionSyntax != null)
			{
				parent = GetParenthesizedExpressionSyntaxParent(parenthesizedExpressionSyntax);
			}
			var memberAccessExpressionSyntax = parent as MemberAccessExpressionSyntax;
			if (memberAccessExpressionSyntax == null)
				return null;
			return memberAccessExpressionSyntax.Parent as InvocationExpressionSyntax;
				
		}

		/// <summary>
		/// Recurses through nested parentheses such as ((x)) and returns the first ancestor that is
		/// not a parenthesized expression.
		/// </summary>
		private static SyntaxNode GetParenthesizedExpressionSyntaxParent(ParenthesizedExpressionSyntax parenthesizedExpression)
		{
			var parenthesizedExpressionSyntax = parenthesizedExpression.Parent as ParenthesizedExpressionSyntax;
			return parenthesizedExpressionSyntax != null ? GetParenthesizedExpressionSyntaxParent(parenthesizedExpressionSyntax) : parenthesizedExpression.Parent;
		}
	}
}

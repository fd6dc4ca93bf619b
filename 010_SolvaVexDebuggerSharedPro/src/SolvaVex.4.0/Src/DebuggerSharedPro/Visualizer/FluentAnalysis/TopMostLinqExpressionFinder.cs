/*
 * Chooses the expressions to visualize. The first query-syntax expression under the node that
 * passes the topmost rules is returned alone. When there is none, it hands the search to the
 * fluent-invocation finder, which returns the outermost method-chain calls. The isFromPredict flag
 * only affects that second search; query syntax is always searched inward.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
	public class TopMostLinqExpressionFinder
	{
		public IEnumerable<SyntaxNode> FindTopMostLinqExpressions([NotNull] SyntaxNode node, [NotNull]SemanticModel semanticModel, bool isFromPredict = false)
		{
			// The descendant walk runs in document order, so an outer qualifying query is found
			// before any nested one. A parenthesized wrapper around a qualifying query is itself
			// returned.
			var topmostQueryComprehensionSyntax = node.DescendantNodesAndSelf().FirstOrDefault(IsTopmostQueryComprehensionSyntax);
			if (topmostQueryComprehensionSyntax != null)
				return new[] { topmostQueryComprehensionSyntax };
			// Each call builds a new finder, which builds its own list of finders.
			NotSourceFluentExpressionsFinder notSourceFluentExpressionsFinder = new NotSourceFluentExpressionsFinder();
			return notSourceFluentExpressionsFinder.FindTopMostFluentInvocations(node, semanticModel, isFromPredict); 
		}


		/// <summary>
		/// A query is topmost unless some ancestor is a lambda, or its nearest enclosing invocation
		/// fails to contain its nearest enclosing argument list.
		/// </summary>
		public bool IsTopmostQueryComprehensionSyntax(SyntaxNode node)
		{
			var parenthesizedExpressionSyntax = node as ParenthesizedExpressionSyntax;
			if (parenthesizedExpressionSyntax != null)
			{
				return IsTopmostQueryComprehensionSyntax(parenthesizedExpressionSyntax.Expression);
			}
			var queryExpressionSyntax = node as QueryExpressionSyntax;
			if (queryExpressionSyntax == null)
				return false;
			if (
				node.Ancestors()
					.TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node))
					.OfType<LambdaExpressionSyntax>()
					.Any())
			{
				return false;
			}
			// For Foo(from x in xs select x), Foo's argument list lies inside Foo's call, so the
			// result is true. For Bar((from x in xs select x).ToList()), the nearest call is
			// ToList and the nearest argument list is Bar's; ToList's span does not contain it, so
			// the result is false.
			var invocationExpressionSyntax = node.Ancestors().TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node)).OfType<InvocationExpressionSyntax>().FirstOrDefault();
			var argumentListSyntax = node.Ancestors().TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node)).OfType<ArgumentListSyntax>().FirstOrDefault();
			if (invocationExpressionSyntax != null)
			{
				if (argumentListSyntax == null)
					return false;
				if (!invocationExpressionSyntax.Span.Contains(argumentListSyntax.Span))
					return false;
			}
			return true;

		}
	}
}

/*
 * Gathers invocation expressions that look like collection operator calls and keeps only the
 * outermost of each chain. Each invocation is tested against a list of finders, and the first
 * finder that accepts it adds it to the list. The isFromPredict flag decides whether to walk
 * outward through the node's ancestors or inward through its descendants. The finished list is
 * then filtered so that no returned invocation's span lies inside another collected invocation.
 * Nodes located in metadata give an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
	public class NotSourceFluentExpressionsFinder
	{
		/// <summary>
		/// Acceptance by any one finder is enough, so the order only affects which finder is asked
		/// first.
		/// </summary>
		readonly List<INotSourceFluentMethodFinder> _fluentExtensionMethodsFindersCollection = new List<INotSourceFluentMethodFinder>();

		public NotSourceFluentExpressionsFinder()
		{
			_fluentExtensionMethodsFindersCollection.Add(new LinqEnumerableExtensionMethodFinder());
			_fluentExtensionMethodsFindersCollection.Add(new GenericExtensionMethodThatGetCollectionAndReturnCollectionFinder());
			
		}

		public IEnumerable<InvocationExpressionSyntax> FindTopMostFluentInvocations([NotNull] SyntaxNode node,
			[NotNull] SemanticModel semanticModel, bool isFromPredict)
		{
			var invocationList = new List<InvocationExpressionSyntax>();
			if (node.GetLocation().IsInMetadata)
				return invocationList;

			AddFluentExpressionInvocations(node, semanticModel, invocationList, isFromPredict);

			// The Where is deferred, so every enumeration repeats the pairwise span checks. For
			// a.Where(p).Select(q), both calls qualify; the Where span lies inside the Select
			// span, so only the Select call is returned.
			return invocationList.Where(i => NodeIsTopMost(invocationList, i));
		}

		void AddFluentExpressionInvocations(SyntaxNode syntaxNode, SemanticModel semanticModel,
			List<InvocationExpressionSyntax> foundedInvocations, bool isFromPredict)
		{
			// The ancestor walk finds calls that enclose the node; the descendant walk also finds
			// calls nested in arguments and lambdas. Both visit each node once, so nothing is
			// added twice.
			var invocationExpressionSyntaxs = isFromPredict ? syntaxNode.AncestorsAndSelf().OfType<InvocationExpressionSyntax>() : syntaxNode.DescendantNodesAndSelf().OfType<InvocationExpressionSyntax>();
			foreach (var invocation in invocationExpressionSyntaxs)
			{
				if (
					_fluentExtensionMethodsFindersCollection.Any(
						f => f.IsSupportedInvocation(invocation, semanticModel)))
				{
					foundedInvocations.Add(invocation);
				}
			}
		}

		/// <summary>
		/// A node counts as topmost when no other collected node's span contains its span; the
		/// comparison is by reference, so the node is not tested against itself.
		/// </summary>
		bool NodeIsTopMost(IEnumerable<SyntaxNode> nodes, SyntaxNode node)
		{
			return !nodes
				.Where(n => n != node).ToList().Any(o => o.GetLocation().SourceSpan.Contains(node.GetLocation().SourceSpan))
				;
		}


	

	}

	/// <summary>
	/// Accepts a call only if it is an instance-form extension call declared in one of three fixed
	/// static classes and its receiver parameter matches one of the shapes listed below.
	/// </summary>
	internal class LinqEnumerableExtensionMethodFinder:INotSourceFluentMethodFinder
	{
		/// <summary>
		/// These are compared with ToDisplayString of the declaring type, which yields the
		/// namespace-qualified type name.
		/// </summary>
		private const string LinqToEntityClass = "System.Linq.Enumerable";
		const string ImmutableExtensionClass = "System.Linq.ImmutableArrayExtensions";
		const string LinqToData= "System.Data.EnumerableRowCollectionExtensions";



		public bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
		{
			if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol symbol) || !symbol.IsExtensionMethod || symbol.MethodKind != MethodKind.ReducedExtension)
				return false;
			var original = symbol.OriginalDefinition;
			if (!IsLinqOperatorNamespaceSupported(symbol))
				return false;

			if (original.ReducedFrom == null)
				return false;
			var firstParameter = original.ReducedFrom.Parameters.FirstOrDefault();
			if (firstParameter == null)
				return false;

			if (firstParameter.Type.IsGenericIEnumerable())
				return true;

			// OfType and Cast take a non-generic IEnumerable receiver, which fails the generic
			// check above, so they are accepted by name.
			if (symbol.Name == "OfType")
				return true;

			if (symbol.Name =="Cast")
				return true;

			if (firstParameter.Type.Name == "IOrderedEnumerable")
				return true;

			// These names cover the receivers of the System.Data and immutable-array extension
			// classes that the namespace check allows.
			if (firstParameter.Type.Name == "EnumerableRowCollection")
				return true;
			

			if (firstParameter.Type.Name == "ImmutableArray")
				return true;

			return false;

		}

		/// <summary>
		/// Repeats the instance-form extension guard so that this method also handles a null symbol
		/// on its own.
		/// </summary>
		static bool IsLinqOperatorNamespaceSupported(IMethodSymbol expressionSymbol)
		{
			// we searching for method extensions only

			if (expressionSymbol == null || !expressionSymbol.IsExtensionMethod || expressionSymbol.MethodKind != MethodKind.ReducedExtension)
				return false;

			var symbol = expressionSymbol.OriginalDefinition;
			if (symbol.ContainingSymbol.ToDisplayString() == LinqToEntityClass)
				return true;
			if (symbol.ContainingSymbol.ToDisplayString() == LinqToData)
				return true;
			if (symbol.ContainingSymbol.ToDisplayString() == ImmutableExtensionClass)
				return true;

			return false;
		}

		/// <summary>
		/// Looks only at a block body, so an expression-bodied method yields nothing. Only calls
		/// written as a.b(...) are candidates or containers, and it keeps those whose span no other
		/// candidate contains.
		/// </summary>
		IEnumerable<InvocationExpressionSyntax> GetTopMostInvocationsNodes(MethodDeclarationSyntax methotdNode)
		{
			var block = methotdNode.ChildNodes().OfType<BlockSyntax>().FirstOrDefault();
			if (block == null)
				return Enumerable.Empty<InvocationExpressionSyntax>();
			var invocationsInBlock = block.DescendantNodes().OfType<InvocationExpressionSyntax>()
				.Where(i => i.Expression != null && i.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
				.ToList();

			return
				invocationsInBlock
					.Where(node => IsSourceSpanIsTopMost(invocationsInBlock.Except(node.Enumerate()), node));
		}

		bool IsSourceSpanIsTopMost(IEnumerable<SyntaxNode> otherNodes, SyntaxNode node)
		{
			return !otherNodes
				.Any(o => o.GetLocation().SourceSpan.Contains(node.GetLocation().SourceSpan));


		}



	}

	/// <summary>
	/// Broader than the LINQ finder: it accepts an instance-form extension call from any declaring
	/// class if its static first parameter passes the exact generic check.
	/// </summary>
	class GenericExtensionMethodThatGetCollectionAndReturnCollectionFinder : INotSourceFluentMethodFinder
	{


		public bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel)
		{
			if (!(semanticModel.GetSymbolInfo(invocationExpression.Expression).Symbol is IMethodSymbol symbol) || !symbol.IsExtensionMethod || symbol.MethodKind != MethodKind.ReducedExtension)
				return false;
			var reducedFrom = symbol.OriginalDefinition.ReducedFrom;
			if (reducedFrom == null)
				return false;

			// Passing false selects the exact check, so a receiver declared as List<T>,
			// IOrderedEnumerable<T> or EnumerableRowCollection is rejected by this finder.
			if (!IsFirstMethodParameterIsGenericIEnumerable(reducedFrom, false))
				return false;

			if (reducedFrom.ReturnType == null)
				return false;
			return true;

		}

		/// <summary>
		/// canInherit chooses between the exact generic test and the looser test below, which also
		/// accepts implementing types and two type names.
		/// </summary>
		static bool IsFirstMethodParameterIsGenericIEnumerable(IMethodSymbol methodSymbolReducedFrom, bool canInherit)
		{
			var firstParameter = methodSymbolReducedFrom.Parameters.FirstOrDefault();
			if (firstParameter == null)
				return false;
			if (canInherit)
				return IsTypeIsOrImplementGenericIEnumerable(firstParameter.Type);

			return IsTypeIsGenericEnumerable(firstParameter.Type);
		}

		static bool IsTypeIsOrImplementGenericIEnumerable(ITypeSymbol typeSymbol)
		{
			if (typeSymbol.IsGenericIEnumerable())
				return true;

			if (typeSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
				return true;

			if (typeSymbol.Name == "IOrderedEnumerable")
				return true;

			if (typeSymbol.Name == "EnumerableRowCollection")
				return true;


			return false;
		}

		public static bool IsTypeIsGenericEnumerable(ITypeSymbol typeSymbol)
		{
			if (typeSymbol.IsGenericIEnumerable())
				return true;
			return false;
		}


		IEnumerable<InvocationExpressionSyntax> GetTopMostInvocationsNodes(MethodDeclarationSyntax methotdNode)
		{
			var block = methotdNode.ChildNodes().OfType<BlockSyntax>().FirstOrDefault();
			if (block == null)
				return Enumerable.Empty<InvocationExpressionSyntax>();
			var invocationsInBlock = block.DescendantNodes().OfType<InvocationExpressionSyntax>()
				.Where(i => i.Expression != null && i.Expression.IsKind(SyntaxKind.SimpleMemberAccessExpression))
				.ToList();

			return
				invocationsInBlock
					.Where(node => IsSourceSpanIsTopMost(invocationsInBlock.Except(node.Enumerate()), node));
		}
		bool IsSourceSpanIsTopMost(IEnumerable<SyntaxNode> otherNodes, SyntaxNode node)
		{
			return !otherNodes
				.Any(o => o.GetLocation().SourceSpan.Contains(node.GetLocation().SourceSpan));


		}
	}
}

/*
 * Given the outermost call of a fluent method chain, walks inward through each call's
 * member-access receiver, unwrapping any parentheses, to find the expression the chain starts
 * from. Each step continues only while the assertion object agrees the current call should be
 * visited and the receiver passes semantic-model checks for enumerable or generator sources.
 * IQueryable receivers can be rejected on request. The walk returns the deepest receiver that
 * passes, or the call at which it stopped.
 */
using System;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Roslyn;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Find sourceCollection for Linq Queries in runtime. The InvocationExpressionSyntax that received in constructor has to be ok for this query ( <see cref="FluentExpressionSyntaxRewriterAssertion.IsValidForAnalysis"/>).
    /// Usage:
    /// FindSourceCollection(). This method gives the source collection isn't matter if the query is single or multiple query.
    /// </summary>
    internal class SourceCollectionFinder
    {
        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        /// <summary>
        /// Built from the same expression and model as this finder; its NodeShouldBeVisited check
        /// bounds how far inward FindSourceCollection may walk.
        /// </summary>
        private readonly FluentExpressionSyntaxRewriterAssertion _rewriterAssertion;
        private readonly SemanticModel _semanticModel;

        public SourceCollectionFinder(InvocationExpressionSyntax fluentExpressionSyntax, SemanticModel semanticModel)
        {
            // Both arguments are required, and a null one throws ArgumentNullException before any
            // field is set.
            if (fluentExpressionSyntax == null)
                throw new ArgumentNullException(nameof(fluentExpressionSyntax));
            if (semanticModel == null)
                throw new ArgumentNullException(nameof(semanticModel));

            _fluentExpressionSyntax = fluentExpressionSyntax;
            _rewriterAssertion = new FluentExpressionSyntaxRewriterAssertion(fluentExpressionSyntax, semanticModel);
            _semanticModel = semanticModel;
        }

        /// <summary>
        /// Find sourceCollection for Linq Queries in runtime. The InvocationExpressionSyntax that received in constructor has to be ok for this query ( <see cref="FluentExpressionSyntaxRewriterAssertion.IsValidForAnalysis"/>).
        /// Usage:
        /// FindSourceCollection(false)      -> This query will not detect IQueryable as sourceCollection (in multiple query or single query).
        /// FindSourceCollection(true)       -> This query detect IQueryable as sourceCollection (in single query or multiple query).
        /// </summary>
        /// <param name="includeIQueryable">True if IQueryable is considered to be a source-collection</param>
        /// <returns>source-collection of the passed query</returns>
        public SyntaxNode FindSourceCollection(bool includeIQueryable)
        {
            // Trace for list.Where(f).Select(g): current is the Select call and child is
            // list.Where(f). If Where passes, current becomes Where and child becomes list; list
            // is not an invocation, so if it passes too it is returned. If list fails, the Where
            // call is returned instead.
            InvocationExpressionSyntax current = _fluentExpressionSyntax;

            SyntaxNode child = FindChild(current);
            while (_rewriterAssertion.NodeShouldBeVisited(current) && CanBeSourceCollection(child, includeIQueryable))
            {
                var innovation = child as InvocationExpressionSyntax;
                if (innovation == null)
                {
                    return child;
                }
                // A call with no member-access receiver, such as a bare method call, is itself the
                // start of the chain, so it is returned without looping on a null child.
                if (FindChild(innovation) == null)
                {
                    return innovation;
                }
                current = innovation;
                child = FindChild(current);
            }

            // Reached when the current call should not be visited or its receiver fails the
            // checks; the last call accepted is then the source.
            return current;
        }

        /// <summary>
        /// Returns the receiver of a member-access call, e.g. list for list.Where(f) or for
        /// (list).Where(f). Calls that are not member accesses yield null.
        /// </summary>
        private SyntaxNode FindChild(InvocationExpressionSyntax invocation)
        {
            var expression = invocation.Expression as MemberAccessExpressionSyntax;
            if (expression == null)
            {
                return null;
            }

            var parenthesizedExpressionSyntax = expression.Expression as ParenthesizedExpressionSyntax;
            if (parenthesizedExpressionSyntax == null)
            {
                return expression.Expression;
            }

            return FindChild(parenthesizedExpressionSyntax);
        }

        /// <summary>
        /// Recurses through any depth of nested parentheses, so ((list)) yields list.
        /// </summary>
        private SyntaxNode FindChild(ParenthesizedExpressionSyntax parenthesizedExpressionSyntax)
        {
            var child = parenthesizedExpressionSyntax.Expression as ParenthesizedExpressionSyntax;
            if (child != null)
            {
                return FindChild(child);
            }

            return parenthesizedExpressionSyntax.Expression;
        }

        /// <summary>
        /// Counts a call as a source unless it resolves to a method declared on
        /// System.Linq.Enumerable; an unresolved symbol also counts as a source.
        /// </summary>
        private bool MustBeSourceCollection(InvocationExpressionSyntax invocationNode, bool includeIQueryable)
        {
            var methodSymbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
            if (methodSymbol == null)
            {
                return true;
            }

            if (methodSymbol.OriginalDefinition.ContainingSymbol.ToDisplayString() == "System.Linq.Enumerable")
            {
                return false;
            }

            return true;
        }

        private bool CanBeSourceCollection(SyntaxNode syntaxNode, bool includeIQueryable)
        {
            // The IQueryable checks run first so that, when IQueryable is excluded, a queryable
            // receiver is rejected even though it would also pass the enumerable checks below.
            if (includeIQueryable == false)
            {
                bool isIQueryable = syntaxNode.IsIQueryableType(_semanticModel);
                bool isIQueryableType = syntaxNode.IsIQueryableInvocationExpression(_semanticModel);
                if ((isIQueryable || isIQueryableType))
                {
                    return false;
                }
            }

            // Invocations get two extra chances, as a LINQ generator or by return type, before the
            // general symbol and type check.
            var invocationNode = syntaxNode as InvocationExpressionSyntax;
            if (invocationNode != null)
            {
                if (IsLinqCollectionGenerator(invocationNode))
                {
                    return true;
                }

                if (ImplementEnumerableInterface(invocationNode))
                {
                    return true;
                }
            }

            if (IsGenericEnumerable(syntaxNode))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the generic definition's containing type by display name, so Range, Repeat and
        /// Empty are matched whatever their type arguments.
        /// </summary>
        private bool IsLinqCollectionGenerator(InvocationExpressionSyntax invocationNode)
        {
            var methodSymbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
            if (methodSymbol == null)
            {
                return false;
            }

            var originalDefinition = methodSymbol.OriginalDefinition;
            if (originalDefinition.ContainingSymbol.ToDisplayString() != "System.Linq.Enumerable")
            {
                return false;
            }

            if (originalDefinition.Name == nameof(Enumerable.Range))
            {
                return true;
            }

            if (originalDefinition.Name == nameof(Enumerable.Repeat))
            {
                return true;
            }

            if (originalDefinition.Name == nameof(Enumerable.Empty))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the definition's return type, e.g. IEnumerable&lt;TSource&gt; rather than a
        /// constructed form; the call qualifies if that type, or any interface it implements,
        /// passes IsGenericIEnumerable.
        /// </summary>
        private bool ImplementEnumerableInterface(InvocationExpressionSyntax invocationNode)
        {
            var methodSymbol = _semanticModel.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
            if (methodSymbol == null)
            {
                return false;
            }

            var originalDefinition = methodSymbol.OriginalDefinition;

            // A void method has no value to enumerate, so it can never be a source.
            if (originalDefinition.ReturnsVoid)
            {
                return false;
            }

            var returnType = originalDefinition.ReturnType;

            if (returnType.IsGenericIEnumerable())
            {
                return true;
            }

            return returnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());
        }

        /// <summary>
        /// Checks the node's resolved symbol first, and only when none resolves falls back to the
        /// expression's type from GetTypeInfo. Every branch taken for a method symbol returns
        /// inside that branch.
        /// </summary>
        private bool IsGenericEnumerable(SyntaxNode syntaxNode)
        {
            var symbol = _semanticModel.GetSymbolInfo(syntaxNode).Symbol;
            if (symbol != null)
            {
                {
                    var methodSymbol = symbol as IMethodSymbol;
                    if (methodSymbol != null)
                    {
                        var originalDefinition = methodSymbol.OriginalDefinition;
                        // For an object creation the symbol is the constructor, so the type being
                        // constructed is checked against IEnumerable<> instead of a return type.
                        if (originalDefinition.MethodKind == MethodKind.Constructor)
                        {
                            return originalDefinition.ContainingType.ImplementsInterface(typeof(IEnumerable<>));
                        }

                        if (originalDefinition.MethodKind != MethodKind.Constructor && originalDefinition.ReturnsVoid)
                        {
                            return false;
                        }

                        var returnType = originalDefinition.ReturnType;
                        if (returnType.IsGenericIEnumerable())
                        {
                            return true;
                        }

                        return returnType.AllInterfaces.Any(i => i.IsGenericIEnumerable());
                    }
                }

                // Non-method symbols are judged by the type GetTypeSymbol gives, testing the type
                // itself and then all of its interfaces.
                var typeSymbol = symbol.GetTypeSymbol();
                if (typeSymbol != null)
                {
                    if (typeSymbol.IsGenericIEnumerable())
                    {
                        return true;
                    }

                    return typeSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable());
                }

                // Reached only when GetTypeSymbol returns null; a property then qualifies through
                // its getter's return type, and a property with no getter fails.
                if (symbol.Kind == SymbolKind.Property)
                {
                    var propertySymbol = symbol as IPropertySymbol;
                    if (propertySymbol?.GetMethod != null)
                    {
                        ITypeSymbol returnType = propertySymbol.GetMethod.ReturnType;
                        if (returnType.IsGenericIEnumerable())
                        {
                            return true;
                        }
                        if (returnType.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            // With no resolved symbol the expression's own type decides; an expression with no
            // type at all is not a source.
            TypeInfo typeInfo = _semanticModel.GetTypeInfo(syntaxNode);
            var typeSym = typeInfo.Type;
            if (typeSym == null)
            {
                return false;
            }

            if (typeSym.IsGenericIEnumerable())
            {
                return true;
            }

            return typeSym.AllInterfaces.Any(i => i.IsGenericIEnumerable());
        }
    }
}

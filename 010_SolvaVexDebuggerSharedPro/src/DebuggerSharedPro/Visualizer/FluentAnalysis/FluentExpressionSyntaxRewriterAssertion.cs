/*
 * Decides which invocation nodes FlowTracerSyntaxRewriter may wrap for one fluent expression. A
 * node qualifies when its span lies inside the expression's span and it is either the expression
 * itself or a link in the chain leading up to it. Chain links are checked by walking parent
 * invocations until the top expression is reached.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
    public class FluentExpressionSyntaxRewriterAssertion
    {
        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        private readonly SemanticModel _model;

        public FluentExpressionSyntaxRewriterAssertion(InvocationExpressionSyntax fluentExpressionSyntax, SemanticModel model)
        {
            _fluentExpressionSyntax = fluentExpressionSyntax;
            _model = model;
        }

        public bool NodeShouldBeVisited(InvocationExpressionSyntax invocationNode)
        {
            if (!IsNodeRelevantForVisiting(invocationNode))
                return false;

            return ChainOfEnumerableInvocations(invocationNode);
        }

        /// <summary>
        /// Span containment: with the expression at 10–40, a node at 12–30 passes, while one
        /// starting at 5 or ending at 45 fails.
        /// </summary>
        private bool IsNodeRelevantForVisiting(InvocationExpressionSyntax invocationNode)
        {
            if (invocationNode == null)
                return false;

            if (invocationNode.GetLocation().SourceSpan.Start < _fluentExpressionSyntax.GetLocation().SourceSpan.Start)
                return false;

            if (_fluentExpressionSyntax.GetLocation().SourceSpan.End < invocationNode.GetLocation().SourceSpan.End)
                return false;

            return true;
        }

        private bool ChainOfEnumerableInvocations(InvocationExpressionSyntax invocationNode)
        {
            // The top expression is accepted without a type check, so a final call need not return
            // IEnumerable<T>.
            if (invocationNode == _fluentExpressionSyntax)
                return true;

            // Walks upward from the node without checking the top expression itself; a null parent
            // means the node lies outside the chain.
            for (var invocation = invocationNode; invocation != _fluentExpressionSyntax; invocation = FluentInvocationExpressionSyntaxHelpers.GetParentInvocation(invocation))
            {
                if (invocation == null)
                    return false; // no parent 

                var invocationSymbol = _model.GetSymbolInfo(invocationNode.Expression).Symbol as IMethodSymbol;
                if (invocationSymbol == null)
                    return false;

                // An Enumerable.OfType or Enumerable.Cast call ends the walk with acceptance, so
                // the links above it are not checked.
                if (invocationSymbol.ContainingSymbol.ToDisplayString() == "System.Linq.Enumerable" &&
                    invocationSymbol.Name == "OfType")
                {
                    /// OfType may cast to other type : Farm.Animals.OfType<Duck>().AsObject();
                    return true;
                }

                if (invocationSymbol.ContainingSymbol.ToDisplayString() == "System.Linq.Enumerable" &&
                    invocationSymbol.Name == "Cast")
                {
                    /// Cast may cast to other type : Farm.Animals.Cast<Duck>().AsObject();
                    return true;
                }

                // Every other link must be an extension method invocation whose return type
                // implements IEnumerable<T>.
                if (!IsExtentionsMethodInvocation(invocation))
                    return false;

                if (!IsReturnTypeImplementIEnumerableOfT(invocation))
                    return false;
            }

            return true;
        }

        private bool IsExtentionsMethodInvocation(InvocationExpressionSyntax invocationExpression)
        {
            return FluentInvocationExpressionSyntaxHelpers.IsExtentionsMethodInvocation(invocationExpression, _model);
        }

        private bool IsReturnTypeImplementIEnumerableOfT(InvocationExpressionSyntax invocationExpression)
        {
            return FluentInvocationExpressionSyntaxHelpers.IsReturnTypeImplementIEnumerableOfT(invocationExpression, _model);
        }
    }
}

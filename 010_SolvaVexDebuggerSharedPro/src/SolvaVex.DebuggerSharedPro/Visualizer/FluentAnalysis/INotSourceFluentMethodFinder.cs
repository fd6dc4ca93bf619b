/*
 * Decides, using the semantic model, whether an invocation expression is supported.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
    public interface INotSourceFluentMethodFinder
    {
        bool IsSupportedInvocation(InvocationExpressionSyntax invocationExpression, SemanticModel semanticModel);
    }
}

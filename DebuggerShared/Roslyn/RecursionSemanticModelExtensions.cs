using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    public static class RecursionSemanticModelExtensions
    {
        /// <summary>The calls in a method's body to the method itself; none where there is no method.</summary>
        public static IEnumerable<InvocationExpressionSyntax> GetRecursiveCallInvocations(this SemanticModel semanticModel, MethodDeclarationSyntax method)
        {
            if (method == null)
            {
                return Enumerable.Empty<InvocationExpressionSyntax>();
            }
            var methodSymbol = (IMethodSymbol)semanticModel.GetDeclaredSymbol(method);
            return method.DescendantNodes().OfType<InvocationExpressionSyntax>()
                .Where(invocation => SymbolEqualityComparer.Default.Equals(
                    (semanticModel.GetSymbolInfo(invocation).Symbol as IMethodSymbol)?.OriginalDefinition, methodSymbol))
                .ToList();
        }
    }
}

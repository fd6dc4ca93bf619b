using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>An expression taken out into a method of its own: the new method, and the call that stands for the expression.</summary>
    public class ExtractMethodResult
    {
        public ExtractMethodResult(SyntaxNode methodDeclarationNode, InvocationExpressionSyntax invocation)
        {
            MethodDeclarationNode = methodDeclarationNode;
            Invocation = invocation;
        }

        /// <summary>The new method: the expression's free variables as its parameters, the expression as what it returns.</summary>
        public SyntaxNode MethodDeclarationNode { get; }

        /// <summary>The call of the new method with the variables the expression read, in the order of the parameters.</summary>
        public InvocationExpressionSyntax Invocation { get; }
    }
}

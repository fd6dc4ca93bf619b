using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    public static class ParameterListExtensions
    {
        /// <summary>The parameters of a method, constructor, operator, local function or lambda; an empty list for other code.</summary>
        public static ParameterListSyntax GetParameterList(this SyntaxNode node)
        {
            switch (node)
            {
                case BaseMethodDeclarationSyntax method:
                    return method.ParameterList;
                case LocalFunctionStatementSyntax localFunction:
                    return localFunction.ParameterList;
                case ParenthesizedLambdaExpressionSyntax lambda:
                    return lambda.ParameterList;
                case SimpleLambdaExpressionSyntax lambda:
                    return SyntaxFactory.ParameterList(SyntaxFactory.SingletonSeparatedList(lambda.Parameter));
                case AnonymousMethodExpressionSyntax anonymous when anonymous.ParameterList != null:
                    return anonymous.ParameterList;
                default:
                    return SyntaxFactory.ParameterList();
            }
        }
    }
}

using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>Helpers over the syntax node of an executable context (<see cref="ExecutableContextExtensions.GetMostNestedExecutableContext"/>).</summary>
    public static class Node
    {
        /// <summary>
        /// Roslyn's data flow analysis of the code of <paramref name="codeContext"/> (a method's or accessor's body, a local
        /// function's body, or a whole lambda, so that what the lambda captures counts as flowing in), keeping of the declared
        /// variables those declared before <paramref name="position"/>. Where Roslyn cannot analyse the context, it is empty.
        /// </summary>
        public static UsefulDataFlowAnalysis GetDataFlowInCodeContextUpToPosition(this SemanticModel semanticModel, SyntaxNode codeContext, int position)
        {
            var region = GetDataFlowRegion(codeContext);
            var analysis = region is ExpressionSyntax expression ? semanticModel.AnalyzeDataFlow(expression)
                : region is StatementSyntax statement ? semanticModel.AnalyzeDataFlow(statement)
                : null;

            if (analysis == null || !analysis.Succeeded)
            {
                return UsefulDataFlowAnalysis.Empty;
            }

            var declaredBeforePosition = analysis.VariablesDeclared
                                                 .Where(variable => variable.DeclaringSyntaxReferences.Any(reference => reference.Span.Start < position));

            return new UsefulDataFlowAnalysis(declaredBeforePosition, analysis.DataFlowsIn, analysis.CapturedInside);
        }

        private static SyntaxNode GetDataFlowRegion(SyntaxNode codeContext)
        {
            switch (codeContext)
            {
                case AnonymousFunctionExpressionSyntax anonymousFunction:
                    return anonymousFunction;
                case BaseMethodDeclarationSyntax method:
                    return (SyntaxNode)method.Body ?? method.ExpressionBody?.Expression;
                case AccessorDeclarationSyntax accessor:
                    return (SyntaxNode)accessor.Body ?? accessor.ExpressionBody?.Expression;
                case LocalFunctionStatementSyntax localFunction:
                    return (SyntaxNode)localFunction.Body ?? localFunction.ExpressionBody?.Expression;
                case ArrowExpressionClauseSyntax arrow:
                    return arrow.Expression;
                default:
                    return null;
            }
        }
    }
}

using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// Tells whether evaluating an expression again could change the program's state: it calls a method, creates an
    /// object, assigns, increments or decrements, awaits, or (unless the options allow it) reads a property.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SideEffectAnalyzer
    {
        public bool HasSideEffects(SemanticModel model, ExpressionSyntax expression, SideEffectAnalysisOptions options)
        {
            return expression.DescendantNodesAndSelf(node => !(node is AnonymousFunctionExpressionSyntax))
                .Any(node => IsSideEffect(model, node, options));
        }

        private static bool IsSideEffect(SemanticModel model, SyntaxNode node, SideEffectAnalysisOptions options)
        {
            switch (node)
            {
                case InvocationExpressionSyntax _:
                case ObjectCreationExpressionSyntax _:
                case AssignmentExpressionSyntax _:
                case AwaitExpressionSyntax _:
                    return true;
                case PrefixUnaryExpressionSyntax prefix:
                    return prefix.IsKind(SyntaxKind.PreIncrementExpression) || prefix.IsKind(SyntaxKind.PreDecrementExpression);
                case PostfixUnaryExpressionSyntax postfix:
                    return postfix.IsKind(SyntaxKind.PostIncrementExpression) || postfix.IsKind(SyntaxKind.PostDecrementExpression);
                case ElementAccessExpressionSyntax _:
                case IdentifierNameSyntax _:
                    return options.PropertyReadIsSideEffect && model.GetSymbolInfo(node).Symbol is IPropertySymbol;
                default:
                    return false;
            }
        }
    }
}

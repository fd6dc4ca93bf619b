using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// What a property read at the current statement returns, evaluated by the debugger in the current frame. A method
    /// call is not evaluated (it could change the debugged program) unless the user allowed the method at this break:
    /// its value is a <see cref="SideEffectCausingValue"/> until then.
    /// </summary>
    public class DebuggerInvocationResultObtainer : IInvocationResultObtainer
    {
        private readonly VsSDKExpressionEvaluator _evaluator;
        private readonly BreakStateAllowedSideEffectsMethodRepository _allowedMethods;

        public DebuggerInvocationResultObtainer(VsSDKExpressionEvaluator evaluator, BreakStateAllowedSideEffectsMethodRepository allowedMethods)
        {
            _evaluator = evaluator;
            _allowedMethods = allowedMethods;
        }

        public IDataValue GetInvocationReturnValue(SemanticModel semanticModel, ISymbol symbol, SyntaxNode node)
        {
            if (symbol is IPropertySymbol || (symbol is IMethodSymbol && _allowedMethods.IsAllowed(symbol)))
            {
                return _evaluator.EvaluateExpression(node.ToString());
            }
            var method = symbol as IMethodSymbol;
            return method != null && method.MethodKind == MethodKind.Ordinary && !method.ReturnsVoid && node is InvocationExpressionSyntax
                ? new SideEffectCausingValue(method, node.ToString())
                : null;
        }
    }
}

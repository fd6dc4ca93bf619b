using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// What a property read at the current statement returns, evaluated by the debugger in the current frame. A method
    /// call is not evaluated (it could change the debugged program), so its value stays unknown.
    /// </summary>
    public class DebuggerInvocationResultObtainer : IInvocationResultObtainer
    {
        private readonly VsSDKExpressionEvaluator _evaluator;

        public DebuggerInvocationResultObtainer(VsSDKExpressionEvaluator evaluator)
        {
            _evaluator = evaluator;
        }

        public IDataValue GetInvocationReturnValue(SemanticModel semanticModel, ISymbol symbol, SyntaxNode node)
        {
            return symbol is IPropertySymbol ? _evaluator.EvaluateExpression(node.ToString()) : null;
        }
    }
}

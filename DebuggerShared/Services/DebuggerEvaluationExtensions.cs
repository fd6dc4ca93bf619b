using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Services
{
    public static class DebuggerEvaluationExtensions
    {
        /// <summary>
        /// Evaluates the expression in the current stack frame, letting it run what it calls (property getters, methods);
        /// where the debugger cannot, an <see cref="InvalidDataValue"/> with its message.
        /// </summary>
        public static IDataValue EvaluateWithSideEffects(this EnvDTE.Debugger debugger, string expressionText)
        {
            var expression = debugger.GetExpression(expressionText, true, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
            return expression != null && expression.IsValidValue
                ? (IDataValue)new DebugValue(new DteExpressionDebugProperty(expression, expressionText), false)
                : new InvalidDataValue(expressionText, expression?.Value ?? string.Empty, expressionText);
        }
    }
}

using DebuggerShared.Services;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>Evaluates an expression in the debugger's current stack frame.</summary>
    public class VsSDKExpressionEvaluator
    {
        public const int EvaluationTimeoutMilliseconds = 5000;

        /// <summary>The value of <paramref name="expressionText"/>, or null where the debugger cannot evaluate it.</summary>
        public DebugValue EvaluateExpression(string expressionText)
        {
            var expression = VisualStudioServices.DteDebugger.GetExpression(expressionText, true, EvaluationTimeoutMilliseconds);
            return expression != null && expression.IsValidValue
                ? new DebugValue(new DteExpressionDebugProperty(expression, expressionText), false)
                : null;
        }

        /// <summary>
        /// The value of <paramref name="expressionText"/>, or an <see cref="InvalidDataValue"/> holding the debugger's message
        /// where it cannot evaluate it. <paramref name="useLinqPad"/> asks for LINQPad's evaluator, which this host does not hold.
        /// </summary>
        public IDataValue EvaluateExpression(string expressionText, int MillisecondsTimeout, bool useLinqPad)
        {
            var expression = VisualStudioServices.DteDebugger.GetExpression(expressionText, true, MillisecondsTimeout);
            if (expression != null && expression.IsValidValue)
            {
                return new DebugValue(new DteExpressionDebugProperty(expression, expressionText), false);
            }
            return new InvalidDataValue(expressionText, expression?.Value, expressionText);
        }
    }
}

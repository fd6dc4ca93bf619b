using DebuggerShared.Services;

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
    }
}

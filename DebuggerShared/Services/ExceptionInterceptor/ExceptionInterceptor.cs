using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.ExpressionEvaluation;

namespace DebuggerShared.Services.ExceptionInterceptor
{
    /// <summary>
    /// Reads the exception the debugger stopped on from its <c>$exception</c> pseudo-variable in the current frame,
    /// with the exceptions it wraps.
    /// </summary>
    public class ExceptionInterceptor : IExceptionInterceptor
    {
        private const string CurrentExceptionExpression = "$exception";

        private readonly VsSDKExpressionEvaluator _evaluator;

        public ExceptionInterceptor(VsSDKExpressionEvaluator evaluator)
        {
            _evaluator = evaluator;
        }

        public ISolvaVexExceptionDetails GetCurrentException()
        {
            return ExceptionModel.TryCreateExceptionModel(_evaluator.EvaluateExpression(CurrentExceptionExpression), out ExceptionModel model, out _)
                ? model
                : null;
        }
    }
}

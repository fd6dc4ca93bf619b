using System.Linq;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>Evaluates an expression in the debugger's current stack frame.</summary>
    public class VsSDKExpressionEvaluator : IExpressionEvaluator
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

        IDataValue IExpressionEvaluator.EvaluateExpression(string expressionText)
        {
            return EvaluateExpression(expressionText, EvaluationTimeoutMilliseconds);
        }

        /// <summary>
        /// The value of <paramref name="expressionText"/> evaluated within <paramref name="timeout"/> milliseconds; where the
        /// debugger could not evaluate it, an <see cref="InvalidDataValue"/> that says whether it timed out or threw, or a
        /// <see cref="RequiresAllThreadsToRunValue"/>. With <paramref name="backupTimeout"/> an evaluation that timed out is
        /// tried once more. The debugger's automation evaluates on its own engine with its own thread rules, so
        /// <paramref name="allowAllThreadsToRun"/> and <paramref name="useVsCoreWhenDebugging"/> choose nothing here.
        /// </summary>
        public IDataValue EvaluateExpression(string expressionText, uint timeout, bool allowAllThreadsToRun = false, bool backupTimeout = false, bool useVsCoreWhenDebugging = false)
        {
            var expression = VisualStudioServices.DteDebugger.GetExpression(expressionText, true, (int)timeout);
            if (expression != null && expression.IsValidValue)
            {
                return new DebugValue(new DteExpressionDebugProperty(expression, expressionText), false);
            }
            var error = expression?.Value ?? string.Empty;
            var lowerError = error.ToLowerInvariant();
            if (lowerError.Contains("all threads to run"))
            {
                return new RequiresAllThreadsToRunValue(expressionText, expressionText);
            }
            var hasTimedOut = lowerError.Contains("timed out") || lowerError.Contains("timeout");
            if (hasTimedOut && backupTimeout)
            {
                return EvaluateExpression(expressionText, timeout, allowAllThreadsToRun, false, useVsCoreWhenDebugging);
            }
            return new InvalidDataValue(expressionText, error, expressionText, hasTimedOut: hasTimedOut,
                hasThrownException: !hasTimedOut && lowerError.Contains("exception"));
        }

        /// <summary>
        /// The value of <paramref name="expressionText"/> evaluated within <paramref name="MillisecondsTimeout"/> milliseconds, or
        /// an <see cref="InvalidDataValue"/> holding the debugger's message. <paramref name="useLinqPad"/> asks for LINQPad's
        /// evaluator, which this host does not hold.
        /// </summary>
        public IDataValue EvaluateExpression(string expressionText, int MillisecondsTimeout, bool useLinqPad)
        {
            return EvaluateExpression(expressionText, (uint)MillisecondsTimeout);
        }

        /// <summary>
        /// Whether the debugger's expression evaluator can evaluate <paramref name="expression"/>: it cannot evaluate lambdas,
        /// anonymous methods, query expressions, awaits or declarations.
        /// </summary>
        public static bool CanEvaluateExpression(ExpressionSyntax expression)
        {
            return !expression.DescendantNodesAndSelf().Any(n => n is AnonymousFunctionExpressionSyntax || n is QueryExpressionSyntax
                                                                  || n is AwaitExpressionSyntax || n is DeclarationExpressionSyntax);
        }
    }
}

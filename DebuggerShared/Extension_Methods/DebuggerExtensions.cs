using System;
using System.Globalization;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>Evaluations in the debugger's current stack frame, through the DTE's debugger.</summary>
    public static class DebuggerExtensions
    {
        /// <summary>The value of <paramref name="expressionText"/>, evaluated even where it changes the debugged program.</summary>
        public static IDataValue EvaluateWithSideEffects(this Debugger debugger, string expressionText,
            int timeoutMilliseconds = VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds)
        {
            return Evaluate(debugger, expressionText, expressionText, timeoutMilliseconds);
        }

        /// <summary>
        /// The value of <paramref name="expressionText"/>, evaluated with the "nse" format specifier: the debugger refuses
        /// (and reports as the value) what would change the debugged program.
        /// </summary>
        public static IDataValue EvaluateWithoutSideEffects(this Debugger debugger, string expressionText, int timeoutMilliseconds)
        {
            return Evaluate(debugger, expressionText + ", nse", expressionText, timeoutMilliseconds);
        }

        /// <summary>The number <paramref name="expressionText"/> evaluates to (without side effects), or null where it is not one.</summary>
        public static T? GetNumericExpressionValue<T>(this Debugger debugger, string expressionText) where T : struct
        {
            Expression expression = debugger.GetExpression(expressionText + ", nse", false, VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
            if (expression == null || !expression.IsValidValue)
            {
                return null;
            }
            try
            {
                return (T)Convert.ChangeType(expression.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return null;
            }
        }

        private static DebugValue Evaluate(Debugger debugger, string evaluatedText, string expressionText, int timeoutMilliseconds)
        {
            Expression expression = debugger.GetExpression(evaluatedText, true, timeoutMilliseconds);
            return expression == null ? null : new DebugValue(new DteExpressionDebugProperty(expression, expressionText), false);
        }
    }
}

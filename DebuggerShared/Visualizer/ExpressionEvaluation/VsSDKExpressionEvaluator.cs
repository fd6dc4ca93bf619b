using System.Linq;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis.CSharp.Syntax;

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

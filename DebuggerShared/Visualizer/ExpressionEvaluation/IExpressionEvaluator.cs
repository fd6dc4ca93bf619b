using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.ExpressionEvaluation
{
    /// <summary>Evaluates expressions in the debugged program; where it cannot, the value says why (an <see cref="InvalidDataValue"/>).</summary>
    public interface IExpressionEvaluator
    {
        IDataValue EvaluateExpression(string expressionText);

        IDataValue EvaluateExpression(string expressionText, uint timeout, bool allowAllThreadsToRun = false, bool backupTimeout = false, bool useVsCoreWhenDebugging = false);
    }
}

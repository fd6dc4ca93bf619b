using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    /// <summary>
    /// The values of expressions evaluated by the debugger while it stays in one break: an expression is evaluated once,
    /// and the cache is emptied whenever the debugger breaks again or runs.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExpressionEvaluationCache
    {
        private readonly Dictionary<string, IDataValue> _values = new Dictionary<string, IDataValue>();

        public ExpressionEvaluationCache()
        {
            VisualStudioEvents.DebuggerModeChanged += (sender, args) => Clear();
        }

        /// <summary>The value of the expression in the current break (null where the debugger cannot evaluate it).</summary>
        public IDataValue EvaluateNow(string expression)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(expression, out IDataValue value))
                {
                    value = new VsSDKExpressionEvaluator().EvaluateExpression(expression);
                    _values[expression] = value;
                }
                return value;
            }
        }

        private void Clear()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }
    }
}

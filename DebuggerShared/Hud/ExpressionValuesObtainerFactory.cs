using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ExpressionEvaluation;

namespace DebuggerShared.Hud
{
    /// <summary>Starts an <see cref="ExpressionValuesObtainer"/> for expressions of the code the debugger stopped in.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExpressionValuesObtainerFactory
    {
        private readonly VsSDKExpressionEvaluator _evaluator = new VsSDKExpressionEvaluator();

        /// <summary>
        /// Evaluates <paramref name="expressions"/>, written in <paramref name="filePath"/>, in the debugger's current frame
        /// (where that file's code runs), each within <paramref name="timeout"/> milliseconds.
        /// </summary>
        public ExpressionValuesObtainer Create(string filePath, IEnumerable<string> expressions, int timeout = VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds)
        {
            return new ExpressionValuesObtainer(_evaluator, expressions, timeout);
        }
    }
}

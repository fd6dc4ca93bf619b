using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// Evaluates expressions in the debugger's current frame once the caller has subscribed (on the dispatcher, after
    /// the running work), and hands the values on through <see cref="ExpressionValuesObtained"/>. Disposed before
    /// that, it evaluates nothing.
    /// </summary>
    public class ExpressionValuesObtainer : IDisposable
    {
        private readonly VsSDKExpressionEvaluator _evaluator;
        private readonly IReadOnlyList<string> _expressions;
        private readonly int _timeout;
        private bool _disposed;

        public event EventHandler<ExpressionValuesObtainedArgs> ExpressionValuesObtained;

        internal ExpressionValuesObtainer(VsSDKExpressionEvaluator evaluator, IEnumerable<string> expressions, int timeout)
        {
            _evaluator = evaluator;
            _expressions = expressions.ToList();
            _timeout = timeout;
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(Obtain), DispatcherPriority.Background);
        }

        private void Obtain()
        {
            if (_disposed)
            {
                return;
            }
            var values = _expressions
                .Select(text => new ExpressionWithValue(SyntaxFactory.ParseExpression(text), _evaluator.EvaluateExpression(text, (uint)_timeout)))
                .ToList();
            if (!_disposed)
            {
                ExpressionValuesObtained?.Invoke(this, new ExpressionValuesObtainedArgs(values));
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ExpressionEvaluation;

namespace DebuggerShared.Services.ExceptionInterceptor
{
    /// <summary>Hands every caller the one exception interceptor of the session.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionInterceptorFactory
    {
        private readonly object _lock = new object();
        private IExceptionInterceptor _interceptor;

        public IExceptionInterceptor GetOrCreate()
        {
            lock (_lock)
            {
                return _interceptor ?? (_interceptor = new ExceptionInterceptor(new VsSDKExpressionEvaluator()));
            }
        }
    }
}

using System;
using System.Threading;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    static class WithCancellation
    {
        public static object Run(Func<object> function, CancellationToken cancellationToken)
        {
            if (function == null) throw new ArgumentNullException(nameof(function));

            var mainThread = Thread.CurrentThread;
            try
            {
                using (cancellationToken.Register((() =>
                {
                   mainThread.Abort();
                })))
                {
                    return function.Invoke();
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
                throw new TimeoutException("The operation has timed out after.");
            }
        }
    }
}

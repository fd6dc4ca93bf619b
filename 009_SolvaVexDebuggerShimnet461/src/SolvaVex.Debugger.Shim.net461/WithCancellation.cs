/*
 * Runs a function on the calling thread and aborts that thread if the token is canceled first. The
 * abort is reported as a TimeoutException.
 */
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
            var gate = new object();
            var completed = false;
            try
            {
                using (cancellationToken.Register((() =>
                {
                   // The gate stops an abort once the result is recorded. A token that is already
                   // canceled runs this callback at registration and aborts at once.
                   lock (gate) { if (!completed) mainThread.Abort(); }
                })))
                {
                    var result = function.Invoke();
                    lock (gate) { completed = true; }
                    return result;
                }
            }
            catch (ThreadAbortException)
            {
                // Cancels the pending abort so the TimeoutException replaces it.
                Thread.ResetAbort();
                throw new TimeoutException("The operation has timed out after.");
            }
        }
    }
}

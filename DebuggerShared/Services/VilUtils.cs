using System;
using System.Linq;

namespace DebuggerShared.Services
{
    /// <summary>
    /// What an evaluation without side effects (",nse": Visual Studio runs the expression in its IL interpreter, VIL, not in
    /// the debugged program) tells about the code it ran.
    /// </summary>
    public static class VilUtils
    {
        // Thrown by the evaluation itself (aborted, out of time or stack), not by the code it ran.
        private static readonly string[] EvaluationExceptionNames =
        {
            "System.Threading.ThreadAbortException",
            "System.StackOverflowException",
            "System.InsufficientExecutionStackException"
        };

        /// <summary>
        /// Whether an exception that the interpreted run threw (<paramref name="exceptionFullName"/>, its type's full name;
        /// none when empty) is what the real run throws too: not when the interpreter raised it about itself (its own
        /// <c>Ilrun</c> exceptions) or the evaluation was cut short.
        /// </summary>
        public static bool ExceptionCanBeReliablyPredicted(string exceptionFullName)
        {
            if (string.IsNullOrEmpty(exceptionFullName))
            {
                return true;
            }
            if (exceptionFullName.StartsWith("Ilrun.", StringComparison.Ordinal))
            {
                return false;
            }
            return !EvaluationExceptionNames.Contains(exceptionFullName);
        }
    }
}

/*
 * Outcomes of a serialization run: completion, cancellation, timeout, a need to let all threads
 * run, or evaluation failures and terminations.
 */
namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public enum SerializationResult
    {
        Completed,
        Canceled,
        TimedOut,
        AllowAllThreadToRunRequired,
        FailedDueToExceptionInUserCode,
        TerminatedDueToStackOverflow,
        TerminatedDuringEvaluation,
        TerminatedWithErrorDuringEvaluation
    }
}

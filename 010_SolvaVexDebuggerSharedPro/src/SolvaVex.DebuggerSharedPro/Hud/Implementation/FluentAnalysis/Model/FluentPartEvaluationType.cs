/*
 * Evaluation state of a fluent part: NotSet, calculated, timed out or error.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    public enum FluentPartEvaluationType
    {
        NotSet,
        Calculated,
        TimeOut,
        Error
    }
}

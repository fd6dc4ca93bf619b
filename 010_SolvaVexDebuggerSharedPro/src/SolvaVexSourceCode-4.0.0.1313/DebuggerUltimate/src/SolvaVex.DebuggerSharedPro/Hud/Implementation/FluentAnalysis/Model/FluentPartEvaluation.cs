/*
 * Immutable outcome of evaluating one fluent part: an evaluation type plus an optional message.
 * Three shared instances cover the states that carry no message.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    public class FluentPartEvaluation
    {
        public static readonly FluentPartEvaluation Empty = new FluentPartEvaluation(FluentPartEvaluationType.NotSet, null);
        public static readonly FluentPartEvaluation TimeOut = new FluentPartEvaluation(FluentPartEvaluationType.TimeOut, null);
        public static readonly FluentPartEvaluation Ok = new FluentPartEvaluation(FluentPartEvaluationType.Calculated, null);

        public FluentPartEvaluation(FluentPartEvaluationType evaluationType, string message)
        {
            EvaluationType = evaluationType;
            Message = message;
        }

        public FluentPartEvaluationType EvaluationType { get; }
        public string Message { get; }
    }
}

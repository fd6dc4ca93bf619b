namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>The outcome of one prediction: how far it got, and why it stopped short (null when it did not).</summary>
    public class PredictionResult
    {
        public PredictionResult(PredictionResultStatus status, string errorMessage)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }

        public PredictionResultStatus Status { get; }

        public string ErrorMessage { get; }
    }
}

using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>Raised once a prediction's values are recorded and can be shown.</summary>
    public class PredictEvaluationDoneEventArgs : EventArgs
    {
        public PredictEvaluationDoneEventArgs(PredictionResult predictionResult)
        {
            PredictionResult = predictionResult;
        }

        /// <summary>Whether the method could be run at all.</summary>
        public bool Succeeded => PredictionResult.Status != PredictionResultStatus.Failure;

        public PredictionResult PredictionResult { get; }
    }
}

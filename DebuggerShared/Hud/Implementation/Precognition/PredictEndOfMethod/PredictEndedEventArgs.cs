using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    public class PredictEndedEventArgs : EventArgs
    {
        public PredictEndedEventArgs(PredictionResult predictionResult)
        {
            PredictionResult = predictionResult;
        }

        public PredictionResult PredictionResult { get; }
    }
}

using System;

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

        /// <summary>How long instrumenting and compiling the method took.</summary>
        public TimeSpan InstrumentationTimeSpan { get; set; }

        /// <summary>How long running the method in the interpreter took.</summary>
        public TimeSpan PredictTimeSpan { get; set; }

        /// <summary>How long reading the run's values back took.</summary>
        public TimeSpan GetValuesTimeSpan { get; set; }

        /// <summary>The code Predict ran (null when it ran none).</summary>
        public PurpleLineData PurpleLineData { get; set; }
    }
}

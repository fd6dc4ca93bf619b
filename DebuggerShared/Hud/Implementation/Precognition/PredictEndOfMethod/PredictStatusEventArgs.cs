using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    public class PredictStatusEventArgs : EventArgs
    {
        public PredictStatusEventArgs(bool isPredictOn, string failureReason)
        {
            IsPredictOn = isPredictOn;
            FailureReason = failureReason;
        }

        public bool IsPredictOn { get; }

        /// <summary>Why the last prediction could not run, or null.</summary>
        public string FailureReason { get; }
    }
}

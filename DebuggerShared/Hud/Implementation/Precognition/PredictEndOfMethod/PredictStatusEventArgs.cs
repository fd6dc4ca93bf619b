using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    public class PredictStatusEventArgs : EventArgs
    {
        public PredictStatusEventArgs(bool isEnabled, string failureReason)
        {
            IsEnabled = isEnabled;
            FailureReason = failureReason;
        }

        public bool IsEnabled { get; }

        /// <summary>Why the last prediction could not run, or null.</summary>
        public string FailureReason { get; }
    }
}

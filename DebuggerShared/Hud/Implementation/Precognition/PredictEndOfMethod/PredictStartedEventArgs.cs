using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    public class PredictStartedEventArgs : EventArgs
    {
        public PredictStartedEventArgs(PredictedMethod method)
        {
            Method = method;
        }

        /// <summary>The method being predicted.</summary>
        public PredictedMethod Method { get; }
    }
}

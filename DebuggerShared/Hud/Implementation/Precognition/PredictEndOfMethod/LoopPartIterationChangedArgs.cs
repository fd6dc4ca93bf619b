using System;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    public class LoopPartIterationChangedArgs : EventArgs
    {
        public LoopPartIterationChangedArgs(PredictLoopState part)
        {
            Part = part;
        }

        public PredictLoopState Part { get; }
    }
}

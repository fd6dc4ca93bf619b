namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>Gives the method the debugger is stopped in, for Predict to run (null when there is none).</summary>
    public interface IPredictedMethodProvider
    {
        PredictedMethod GetCurrentMethod();
    }
}

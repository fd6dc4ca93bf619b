namespace DebuggerShared.Services
{
    /// <summary>Marks a service whose feature needs the live debugged process, so it is not offered on Predict's values.</summary>
    public interface IDoesntWorkWithPredict
    {
    }
}

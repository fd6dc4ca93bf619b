namespace DebuggerShared.Services
{
    /// <summary>Whether the LINQ analysis is on: the LINQ setting.</summary>
    public class LINQFeatureToggle
    {
        public bool IsEnabled => BugAidSettings.Default.IsBugAidLinqEnabled;
    }
}

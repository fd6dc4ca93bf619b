namespace DebuggerShared.Services
{
    /// <summary>Whether SolvaVex's quick watch replaces Visual Studio's: the quick watch setting.</summary>
    public class QuickWatchFeatureToggle
    {
        public bool IsEnabled => BugAidSettings.Default.IsBugAidQuickWatchEnabled;
    }
}

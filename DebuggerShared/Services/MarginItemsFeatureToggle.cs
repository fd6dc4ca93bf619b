namespace DebuggerShared.Services
{
    /// <summary>Whether the quick-actions margin is on: the context actions setting.</summary>
    public class MarginItemsFeatureToggle
    {
        public bool IsEnabled => BugAidSettings.Default.IsContextActionsEnabled;
    }
}

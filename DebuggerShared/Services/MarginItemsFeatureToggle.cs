using DebuggerShared.Helpers.License;

namespace DebuggerShared.Services
{
    /// <summary>Whether the quick-actions margin is on: the context actions setting, while the trial or licence is valid.</summary>
    public class MarginItemsFeatureToggle
    {
        public bool IsEnabled => BugAidSettings.Default.IsContextActionsEnabled
            && VisualStudioServices.ComponentModel.GetService<ITrialData>().IsTrialOrLicenseValid;
    }
}

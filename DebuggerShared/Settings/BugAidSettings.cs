using System;

namespace DebuggerShared
{
    /// <summary>The extension's settings under the name most callers use; one instance serves both names.</summary>
    public class BugAidSettings : ElviRioSettings
    {
        private static readonly Lazy<BugAidSettings> _default = new Lazy<BugAidSettings>(() => CreateNewSettings(null));

        public new static BugAidSettings Default => _default.Value;

        /// <summary>A separate copy of the saved settings (the options dialog edits one and copies it back on OK).</summary>
        public static BugAidSettings CreateNewSettings(IServiceProvider package)
        {
            var settings = new BugAidSettings();
            settings.Load();
            return settings;
        }
    }
}

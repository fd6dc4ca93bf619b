namespace DebuggerShared.Settings
{
    /// <summary>The glance mode of a settings instance, read as flags.</summary>
    public class GlanceModeSettings
    {
        private readonly ElviRioSettings _settings;

        public GlanceModeSettings(ElviRioSettings settings)
        {
            _settings = settings;
        }

        public static GlanceModeSettings Default => new GlanceModeSettings(BugAidSettings.Default);

        public bool GlanceAll => _settings.GlanceMode == (int)GlanceModeType.Everywhere;

        public bool GlanceCurrentLine => _settings.GlanceMode == (int)GlanceModeType.OnCurrentLine;
    }
}

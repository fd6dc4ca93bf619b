using DebuggerShared.Settings;

namespace DebuggerShared.Visualizer.Dialogs
{
    /// <summary>One choice of the options window's glance mode list.</summary>
    public class GlanceModeOptionViewModel
    {
        public GlanceModeOptionViewModel(GlanceModeType glanceMode, string title)
        {
            GlanceMode = glanceMode;
            Title = title;
        }

        public GlanceModeType GlanceMode { get; }

        public string Title { get; }
    }
}

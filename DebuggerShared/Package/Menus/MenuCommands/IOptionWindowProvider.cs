using DebuggerShared.Visualizer.Dialogs.Options;

namespace DebuggerShared.Package.Menus.MenuCommands
{
    /// <summary>Opens the options window (the HUD tab, or the tab asked for).</summary>
    public interface IOptionWindowProvider
    {
        void ShowOptions();

        void ShowOptions(OptionsTabEnum tabToShow);
    }
}

namespace DebuggerShared.Visualizer.Dialogs.Options
{
    /// <summary>The tab the options window opens at.</summary>
    public enum OptionsTabEnum
    {
        HUD,
        solvaVex
    }
}

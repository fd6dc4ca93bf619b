namespace DebuggerShared.Themes
{
    /// <summary>Keys of the text brushes the theming manager keeps in the application's resources.</summary>
    public static class ThemeResourcesText
    {
        public static readonly object MainTextForegroundBrushKey = "SolvaVex.MainTextForegroundBrush";
        public static readonly object QuickActionEmphasisColorBrushKey = "SolvaVex.QuickActionEmphasisColorBrush";
    }
}

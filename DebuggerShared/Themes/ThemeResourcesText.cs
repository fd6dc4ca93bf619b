namespace DebuggerShared.Themes
{
    /// <summary>Keys of the text brushes that <see cref="ThemingManager" /> keeps in the application's resources.</summary>
    public static class ThemeResourcesText
    {
        public const string MainTextForegroundBrushKey = "MainTextForegroundBrush";
        public const string QuickActionEmphasisColorBrushKey = "QuickActionEmphasisColorBrush";
    }
}

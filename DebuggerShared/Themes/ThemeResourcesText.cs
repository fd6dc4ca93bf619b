using System.Windows;

namespace DebuggerShared.Themes
{
    /// <summary>Keys of the text brushes that <see cref="ThemingManager" /> keeps in the application's resources.</summary>
    public static class ThemeResourcesText
    {
        public static readonly ComponentResourceKey MainTextForegroundBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesText), nameof(MainTextForegroundBrushKey));

        public static readonly ComponentResourceKey QuickActionEmphasisColorBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesText), nameof(QuickActionEmphasisColorBrushKey));
    }
}

using System.Windows;

namespace DebuggerShared.Themes
{
    /// <summary>Keys of the list brushes that <see cref="ThemingManager" /> keeps in the application's resources.</summary>
    public static class ThemeResourcesList
    {
        public static readonly ComponentResourceKey ListItemBackgroundMouseOverBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesList), nameof(ListItemBackgroundMouseOverBrushKey));
    }
}

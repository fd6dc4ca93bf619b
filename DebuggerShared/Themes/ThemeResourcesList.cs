namespace DebuggerShared.Themes
{
    /// <summary>Keys of the list brushes that <see cref="ThemingManager" /> keeps in the application's resources.</summary>
    public static class ThemeResourcesList
    {
        public const string ListItemBackgroundMouseOverBrushKey = "ListItemBackgroundMouseOverBrush";
    }
}

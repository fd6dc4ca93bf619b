namespace DebuggerShared.Themes
{
    /// <summary>Keys of the list brushes in the application's resources.</summary>
    public static class ThemeResourcesList
    {
        public static readonly object ListItemBackgroundMouseOverBrushKey = "SolvaVex.ListItemBackgroundMouseOverBrush";
    }
}

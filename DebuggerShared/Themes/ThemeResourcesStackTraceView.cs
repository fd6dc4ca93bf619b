namespace DebuggerShared.Themes
{
    /// <summary>Keys of the stack trace view's brushes in the application's resources.</summary>
    public static class ThemeResourcesStackTraceView
    {
        public static readonly object StackTraceClassBrushBrushKey = "SolvaVex.StackTraceClassBrush";
        public static readonly object StackTraceMethodBrushBrushKey = "SolvaVex.StackTraceMethodBrush";
        public static readonly object StackTraceNonUserCodeBrushBrushKey = "SolvaVex.StackTraceNonUserCodeBrush";
    }
}

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Keys of the stack trace view's brushes that <see cref="ThemingManager" /> keeps in the application's resources
    /// (the names that 010's <c>CallStackDocumentBuilderBase</c> looks up as well).
    /// </summary>
    public static class ThemeResourcesStackTraceView
    {
        public const string StackTraceClassBrushBrushKey = "StackTraceClassBrush";
        public const string StackTraceMethodBrushBrushKey = "StackTraceMethodBrush";
        public const string StackTraceNonUserCodeBrushBrushKey = "StackTraceNonUserCodeBrush";
    }
}

using System.Windows;

namespace DebuggerShared.Themes
{
    /// <summary>Keys of the stack trace view's brushes that <see cref="ThemingManager" /> keeps in the application's resources.</summary>
    public static class ThemeResourcesStackTraceView
    {
        public static readonly ComponentResourceKey StackTraceClassBrushBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesStackTraceView), nameof(StackTraceClassBrushBrushKey));

        public static readonly ComponentResourceKey StackTraceMethodBrushBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesStackTraceView), nameof(StackTraceMethodBrushBrushKey));

        public static readonly ComponentResourceKey StackTraceNonUserCodeBrushBrushKey =
            new ComponentResourceKey(typeof(ThemeResourcesStackTraceView), nameof(StackTraceNonUserCodeBrushBrushKey));
    }
}

namespace DebuggerShared.Settings
{
    /// <summary>Where values are shown in the code (the numbers are the stored <c>GlanceMode</c> setting).</summary>
    public enum GlanceModeType
    {
        Everywhere = 1,
        OnCurrentLine = 2,
        DontGlance = 3
    }
}

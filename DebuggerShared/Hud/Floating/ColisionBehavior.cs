namespace DebuggerShared.Hud.Floating
{
    /// <summary>What a floating adornment does where it would cover the code.</summary>
    public enum ColisionBehavior
    {
        Hide,
        Show
    }
}

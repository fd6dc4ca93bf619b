namespace DebuggerShared.Hud.Floating
{
    /// <summary>What a floating adornment is placed against.</summary>
    public enum AnchorTarget
    {
        /// <summary>The line of the target.</summary>
        Line,
        /// <summary>The target's own text, wherever it stands on its line.</summary>
        AlwaysInTarget
    }
}

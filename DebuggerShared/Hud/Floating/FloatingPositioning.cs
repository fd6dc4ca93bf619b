namespace DebuggerShared.Hud.Floating
{
    /// <summary>Where a floating adornment stands relative to the line of its target.</summary>
    public enum FloatingPositioning
    {
        /// <summary>Right of the line's text.</summary>
        Right,
        /// <summary>At the right edge of the view, on the line's top.</summary>
        TopRightOfLine,
        /// <summary>At the start of the line's text.</summary>
        PerLine
    }
}

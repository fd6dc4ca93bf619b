namespace DebuggerShared.QuickActions
{
    /// <summary>Draws the guide line from a quick-actions glyph to the open breakpoint or tracepoint editor window of its line.</summary>
    public interface ILineUpdater
    {
        /// <summary>Places the guide line again (after the code view scrolled or zoomed).</summary>
        void UpdateTracepointWindowGuideLine();

        /// <summary>Whether the margin item's line is the one whose breakpoint is being edited.</summary>
        bool ShouldShowLine(MarginItem marginItem);
    }
}

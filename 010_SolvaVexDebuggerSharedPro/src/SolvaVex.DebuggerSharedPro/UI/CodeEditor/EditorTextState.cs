namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Represents the initial text state when focusing the editor
    /// </summary>
    public enum EditorTextState
    {
        /// <summary>
        /// SelectAll is member zero and therefore the default state.
        /// </summary>
        SelectAll,
        PlaceCaretAtEnd
    }
}

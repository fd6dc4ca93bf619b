using System.Windows.Input;
using Microsoft.VisualStudio.Text.Editor;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public class EditorPreviewKeyDownEvent : EditorKeyEvent
    {
        public EditorPreviewKeyDownEvent(ITextView relatedTextView, KeyEventArgs originalArgs, char? matchingCharacter, bool isShiftPressed, bool isCtrlPressed)
            : base(relatedTextView, originalArgs, matchingCharacter, isShiftPressed, isCtrlPressed)
        {
        }
    }
}

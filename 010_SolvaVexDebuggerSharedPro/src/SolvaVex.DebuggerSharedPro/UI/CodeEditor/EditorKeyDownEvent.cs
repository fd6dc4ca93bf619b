/*
 * Key-down form of the editor key event; it adds no state and passes the text view, WPF key
 * arguments, matching character and modifier flags to the base.
 */
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
	public class EditorKeyDownEvent : EditorKeyEvent
	{
		 public EditorKeyDownEvent(ITextView relatedTextView, KeyEventArgs originalArgs, char? matchingCharacter, bool isShiftPressed, bool isCtrlPressed) : base(relatedTextView, originalArgs, matchingCharacter, isShiftPressed, isCtrlPressed)
		 {
		 }
	}
}

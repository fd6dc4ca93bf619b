using System.Windows.Input;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Which key strokes of an embedded editor start, commit and dismiss its completion session: a typed '.' or
    /// Ctrl+Space starts it, Enter or Tab commits the selected item (and is not typed), a character that cannot
    /// continue an identifier commits it and is typed after it, Escape dismisses it.
    /// </summary>
    public class DefaultEditorIntellisenseControllerStrategy
    {
        public DefaultEditorIntellisenseControllerStrategy(IVsProperties vsProperties)
        {
            VsProperties = vsProperties;
        }

        /// <summary>The hosting Visual Studio, for strategies that differ by its version.</summary>
        protected IVsProperties VsProperties { get; }

        public virtual bool ShouldTriggerCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            return IsCompletionTriggerCharacter(sessionData);
        }

        /// <summary>Ctrl+Space is not typed into the editor; a typed '.' stays in the text.</summary>
        public virtual bool IsCompletionTriggerHandled(IntellisenseSessionEventData sessionData)
        {
            return IsCompleteWordGesture(sessionData);
        }

        public virtual bool ShouldCommitCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            if (sessionData.EventKind != IntellisenseSessionEventData.Kind.KeyDown)
            {
                return false;
            }
            if (sessionData.Key == Key.Enter || sessionData.Key == Key.Tab)
            {
                return true;
            }
            char? character = sessionData.MatchingCharacter;
            return character.HasValue && !IsIdentifierCharacter(character.Value) && !char.IsControl(character.Value);
        }

        /// <summary>Enter and Tab only commit; any other committing character is then typed.</summary>
        public virtual bool IsCompletionCommitHandled(IntellisenseSessionEventData sessionData)
        {
            return sessionData.Key == Key.Enter || sessionData.Key == Key.Tab;
        }

        public virtual bool ShouldDismissCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            return sessionData.EventKind == IntellisenseSessionEventData.Kind.KeyDown && sessionData.Key == Key.Escape;
        }

        public virtual bool IsCompletionDismissalHandled(IntellisenseSessionEventData sessionData)
        {
            return true;
        }

        /// <summary>
        /// A '.' once it is in the text (key up), or Ctrl+Space as it is pressed (key down).
        /// </summary>
        protected bool IsCompletionTriggerCharacter(IntellisenseSessionEventData sessionData)
        {
            return IsCompleteWordGesture(sessionData)
                || (sessionData.EventKind == IntellisenseSessionEventData.Kind.KeyUp && sessionData.MatchingCharacter == '.');
        }

        private static bool IsCompleteWordGesture(IntellisenseSessionEventData sessionData)
        {
            return sessionData.EventKind == IntellisenseSessionEventData.Kind.KeyDown
                && sessionData.Key == Key.Space && sessionData.IsCtrlPressed;
        }

        private static bool IsIdentifierCharacter(char character) => char.IsLetterOrDigit(character) || character == '_';
    }
}

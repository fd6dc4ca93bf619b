using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Extension_Methods
{
    public static class GoToExecutionTextViewExtensions
    {
        /// <summary>
        /// Whether the view is a go-to-execution margin: the called method shown inside the editor, below the call, as
        /// Visual Studio shows a peeked definition (an embedded peek view).
        /// </summary>
        public static bool IsGoToExecutionMargin(this ITextView textView)
        {
            return textView != null && textView.Roles.Contains(PredefinedTextViewRoles.EmbeddedPeekTextView);
        }
    }
}

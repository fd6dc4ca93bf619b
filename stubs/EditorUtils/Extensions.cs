// Stands in for EditorUtils (VsVim's helper library over the Visual Studio editor): the extension methods that
// 010's embedded editor calls, written over the served Visual Studio text packages.
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace EditorUtils
{
    public static class Extensions
    {
        /// <returns>The whole current text of the buffer.</returns>
        public static SnapshotSpan GetExtent(this ITextBuffer buffer)
        {
            ITextSnapshot snapshot = buffer.CurrentSnapshot;
            return new SnapshotSpan(snapshot, 0, snapshot.Length);
        }

        public static SnapshotPoint GetStartPoint(this ITextSnapshot snapshot) => new SnapshotPoint(snapshot, 0);

        public static SnapshotPoint GetEndPoint(this ITextSnapshot snapshot) => new SnapshotPoint(snapshot, snapshot.Length);

        public static void MoveCaretTo(this ITextView textView, int position)
        {
            textView.Caret.MoveTo(new SnapshotPoint(textView.TextSnapshot, position));
        }

        /// <summary>Replaces the whole text of the view's buffer.</summary>
        public static void SetText(this ITextView textView, string text)
        {
            ITextBuffer buffer = textView.TextBuffer;
            buffer.Replace(new Span(0, buffer.CurrentSnapshot.Length), text ?? string.Empty);
        }
    }
}

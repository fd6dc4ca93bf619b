using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods
{
    public static class TextViewExtensions
    {
        public static int GetLineNumberZeroBased(this ITextViewLine line)
        {
            return line.Start.GetContainingLine().LineNumber;
        }

        public static int GetLineNumberOneBased(this ITextViewLine line)
        {
            return line.GetLineNumberZeroBased() + 1;
        }

        /// <summary>The parts of the text that the view shows, from its first to its last visible line.</summary>
        public static IEnumerable<SnapshotSpan> GetVisibleSnapshotSpans(this ITextView textView)
        {
            ITextViewLineCollection lines = textView.TextViewLines;
            if (lines == null || lines.FirstVisibleLine == null)
            {
                yield break;
            }
            yield return new SnapshotSpan(lines.FirstVisibleLine.Start, lines.LastVisibleLine.EndIncludingLineBreak);
        }

        public static bool IsVerticalScrollSameAsBefore(this TextViewLayoutChangedEventArgs e)
        {
            return e.NewViewState.ViewportTop == e.OldViewState.ViewportTop;
        }

        /// <summary>The full path of the document a text view shows, or null.</summary>
        public static string GetFullPath(this IVsTextView textView)
        {
            if (textView.GetBuffer(out IVsTextLines lines) != 0 || !(lines is IPersistFileFormat file))
            {
                return null;
            }
            file.GetCurFile(out string path, out uint _);
            return path;
        }
    }
}

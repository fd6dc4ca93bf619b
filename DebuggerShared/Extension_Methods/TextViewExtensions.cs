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

        /// <returns>Where on the screen (in physical pixels) the 1-based line and column of the text view begin: the
        /// bottom left of that character, below which a window can be placed.</returns>
        public static System.Windows.Point GetScreenPointFromLineColumn1Based(this IVsTextView textView, SolvaVex.Infrastructure.Common.Services.DebuggerPosition position)
        {
            IWpfTextView wpfView = Services.VisualStudioServices.VsEditorAdaptersFactoryService.GetWpfTextView(textView);
            ITextSnapshotLine line = wpfView.TextSnapshot.GetLineFromLineNumber(position.Line - 1);
            SnapshotPoint point = line.Start + System.Math.Min(position.Column - 1, line.Length);
            TextBounds bounds = wpfView.GetTextViewLineContainingBufferPosition(point).GetCharacterBounds(point);
            return wpfView.VisualElement.PointToScreen(new System.Windows.Point(bounds.Left - wpfView.ViewportLeft, bounds.Bottom - wpfView.ViewportTop));
        }
    }
}

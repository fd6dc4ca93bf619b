using System.Linq;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Hud;
using DebuggerShared.Services;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>The code views of Visual Studio's text manager, and their carets, buffers and lines.</summary>
    public static class IVsTextManagerExtensions
    {
        /// <returns>The code view that has the focus, or null.</returns>
        public static IVsTextView GetActiveCodeView(this IVsTextManager textManager)
        {
            return textManager.GetActiveView(1, null, out IVsTextView view) == VSConstants.S_OK ? view : null;
        }

        /// <returns>The code view that has the focus, or null.</returns>
        public static IVsTextView GetActiveView(this IVsTextManager textManager) => textManager.GetActiveCodeView();

        /// <returns>The code view that had the focus last, even when another window has it now, or null.</returns>
        public static IVsTextView GetLastActiveCodeView(this IVsTextManager textManager)
        {
            return textManager.GetActiveView(0, null, out IVsTextView view) == VSConstants.S_OK ? view : null;
        }

        /// <returns>The buffer of the code view that has the focus, or null.</returns>
        public static IVsTextLines GetActiveBuffer()
        {
            return VisualStudioServices.VsTextManager.GetActiveCodeView()?.GetBuffer();
        }

        /// <returns>The code view of the open editor that the mouse is over, or null.</returns>
        public static IVsTextView GetCodeViewDirectlyUnderMouseCursor()
        {
            var textView = VisualStudioServices.ComponentModel.GetService<OpenTextViewCollection>().TextViews
                .FirstOrDefault(view => view.VisualElement.IsMouseOver);
            return textView == null ? null : VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(textView);
        }

        /// <returns>The selection of a view, the caret when nothing is selected (lines and columns counted from 0).</returns>
        public static TextSpan GetSelection(this IVsTextView view)
        {
            view.GetSelection(out int startLine, out int startColumn, out int endLine, out int endColumn);
            return new TextSpan { iStartLine = startLine, iStartIndex = startColumn, iEndLine = endLine, iEndIndex = endColumn };
        }

        /// <returns>Where a span begins, line and column counted from 1.</returns>
        public static DebuggerPosition GetBeginLocation(this TextSpan span) => new DebuggerPosition(span.iStartLine + 1, span.iStartIndex + 1);

        public static IVsTextLines GetBuffer(this IVsTextView view)
        {
            return view.GetBuffer(out IVsTextLines lines) == VSConstants.S_OK ? lines : null;
        }

        /// <returns>The height of a line of the view in pixels.</returns>
        public static int GetLineHeight(this IVsTextView view) => (int)view.GetTextViewHost().TextView.LineHeight;

        /// <returns>The column of the last character of a line (both counted from 1).</returns>
        public static int GetLastColumnOfLine1Based(this IVsTextLines lines, int line)
        {
            lines.GetLengthOfLine(line - 1, out int length);
            return length;
        }
    }
}

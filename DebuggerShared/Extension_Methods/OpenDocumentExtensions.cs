using DebuggerShared.Extension_Methods.IVsTextViewEx;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods
{
    public static class OpenDocumentExtensions
    {
        /// <summary>The text view of the document of that full path, where it is open in Visual Studio; else null.</summary>
        public static IVsTextView FromOpenDocumentByFullFilePath(this string fullFilePath)
        {
            return IVsTextViewExtensions.FromOpenDocumentByFullFilePath(fullFilePath);
        }

        /// <summary>
        /// The span of the buffer's current text that a span of the parsed code stands for: the same offsets (the code is
        /// parsed from the buffer's text or from its file), kept within the current text.
        /// </summary>
        public static Span DeNormalizedSpan(this ITextBuffer textBuffer, Span parsedCodeSpan)
        {
            int length = textBuffer.CurrentSnapshot.Length;
            return Span.FromBounds(System.Math.Min(parsedCodeSpan.Start, length), System.Math.Min(parsedCodeSpan.End, length));
        }
    }
}

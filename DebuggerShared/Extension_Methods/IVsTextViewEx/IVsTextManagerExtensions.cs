using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods.IVsTextViewEx
{
    public static class IVsTextManagerExtensions
    {
        /// <summary>The code view that has the focus, or null when none has.</summary>
        public static IVsTextView GetActiveCodeView(this IVsTextManager textManager)
        {
            return textManager != null && textManager.GetActiveView(1, null, out IVsTextView view) == 0 ? view : null;
        }
    }
}

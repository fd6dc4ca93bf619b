using System;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Extension_Methods.IVsTextViewEx
{
    public static class IVsTextViewExtensions
    {
        /// <summary>The editor's text view host behind a text view of the text manager, or null.</summary>
        public static IWpfTextViewHost GetTextViewHost(this IVsTextView textView)
        {
            var userData = textView as IVsUserData;
            if (userData == null)
            {
                return null;
            }
            Guid hostGuid = DefGuidList.guidIWpfTextViewHost;
            userData.GetData(ref hostGuid, out object host);
            return host as IWpfTextViewHost;
        }

        /// <summary>The text view of a document window frame, or null when the frame shows none.</summary>
        public static IVsTextView SafeGetTextView(this IVsWindowFrame frame)
        {
            try
            {
                return frame == null ? null : VsShellUtilities.GetTextView(frame);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The text view of the document of that full path, where it is open in Visual Studio; else null.</summary>
        public static IVsTextView FromOpenDocumentByFullFilePath(string fullFilePath)
        {
            return VsShellUtilities.IsDocumentOpen(ServiceProvider.GlobalProvider, fullFilePath, Guid.Empty,
                out IVsUIHierarchy _, out uint _, out IVsWindowFrame frame)
                ? frame.SafeGetTextView()
                : null;
        }
    }
}

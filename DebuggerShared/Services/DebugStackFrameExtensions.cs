using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public static class DebugStackFrameExtensions
    {
        /// <summary>The path of the source file the frame is in, or null when the frame has no source.</summary>
        public static string GetDocumentFilePath(this IDebugStackFrame2 frame)
        {
            if (frame.GetDocumentContext(out IDebugDocumentContext2 context) != VSConstants.S_OK || context == null)
            {
                return null;
            }

            return context.GetName(enum_GETNAME_TYPE.GN_FILENAME, out string fileName) == VSConstants.S_OK ? fileName : null;
        }
    }
}

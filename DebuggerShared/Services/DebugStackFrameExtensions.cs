using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol;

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

        /// <summary>A frame of the program's own code: one the debugger has source for (not external or native code).</summary>
        public static bool IsRealFrame(this IDebugStackFrame2 frame)
        {
            return frame != null && frame.GetDocumentContext(out IDebugDocumentContext2 context) == VSConstants.S_OK && context != null;
        }

        /// <summary>The debugger's description of the frame: its function and module names.</summary>
        public static FRAMEINFO GetFrameInfo(this IDebugStackFrame2 frame)
        {
            var info = new FRAMEINFO[1];
            frame.GetInfo(enum_FRAMEINFO_FLAGS.FIF_FUNCNAME | enum_FRAMEINFO_FLAGS.FIF_MODULE, 0, info);
            return info[0];
        }

        /// <summary>The frame as the cloud debugger protocol names it.</summary>
        public static StackFrameInfo ToStackFrameInfo(this FRAMEINFO info)
        {
            return new StackFrameInfo { FunctionName = info.m_bstrFuncName, ModuleName = info.m_bstrModule };
        }
    }
}

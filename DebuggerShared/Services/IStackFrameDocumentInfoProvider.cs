using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.CloudDebugger.Protocol;

namespace DebuggerShared.Services
{
    /// <summary>Finds the source document of a stack frame, and again later by the frame's protocol description.</summary>
    public interface IStackFrameDocumentInfoProvider
    {
        /// <summary>The frame's document, or null when its source is not on this machine.</summary>
        StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame);

        /// <summary>The local file of a frame whose document was found before, or null.</summary>
        string DocumentLocalFilePath(StackFrameInfo frameInfo);
    }
}

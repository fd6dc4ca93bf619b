using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    /// <summary>Finds the source document of a stack frame, for the host SolvaVex runs in.</summary>
    public interface IStackFrameDocumentInfoProviderSpecific
    {
        StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame);
    }
}

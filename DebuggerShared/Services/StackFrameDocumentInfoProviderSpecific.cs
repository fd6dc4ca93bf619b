using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public abstract class StackFrameDocumentInfoProviderSpecific : IStackFrameDocumentInfoProviderSpecific
    {
        public abstract StackFrameDocumentInfo GetDocumentInfo(IDebugStackFrame2 frame);
    }
}

using Microsoft.VisualStudio.Debugger.Interop;

namespace SafeDebuggerShared.Visualizer.Controller
{
    public interface ICurrentStackFrameFinder
    {
        IDebugStackFrame2 CurrentVsSdkFrame { get; set; }

        IDebugStackFrame2 TopMostVsSdkFrame { get; }
    }
}

using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Visualizer
{
    /// <summary>Where the debugger broke: the process, the thread, the stack frame and its source file.</summary>
    public class DebuggerBreakStateData
    {
        public DebuggerBreakStateData(uint processId, uint win32ThreadId, IDebugStackFrame2 vsStackFrame, string codeFileName)
        {
            ProcessID = processId;
            Win32ThreadId = win32ThreadId;
            VsStackFrame = vsStackFrame;
            CodeFileName = codeFileName;
        }

        public uint ProcessID { get; }

        public uint Win32ThreadId { get; }

        public IDebugStackFrame2 VsStackFrame { get; }

        public string CodeFileName { get; }
    }
}

using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Visualizer
{
    /// <summary>Where the debugger broke: the process, the thread, the stack frame and its source file.</summary>
    public class DebuggerBreakStateData
    {
        private readonly Func<DebuggerBreakParseData> _parseDataProvider;

        public DebuggerBreakStateData(uint processId, uint win32ThreadId, IDebugStackFrame2 vsStackFrame, string codeFileName,
            Func<DebuggerBreakParseData> parseDataProvider = null)
        {
            _parseDataProvider = parseDataProvider;
            ProcessID = processId;
            Win32ThreadId = win32ThreadId;
            VsStackFrame = vsStackFrame;
            CodeFileName = codeFileName;
        }

        public uint ProcessID { get; }

        public uint Win32ThreadId { get; }

        public IDebugStackFrame2 VsStackFrame { get; }

        public string CodeFileName { get; }

        /// <summary>The parsed code of the current frame (from the <c>DebugController</c> that made this state); null outside break mode.</summary>
        public DebuggerBreakParseData GetUpdatedParseData() => _parseDataProvider?.Invoke();
    }
}

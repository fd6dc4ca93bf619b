using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
    /// <summary>The Visual Studio debugger's own (internal) view of where the user is: the selected and the top-most frame.</summary>
    public interface IDebuggerInternalAdapter
    {
        IDebugStackFrame2 CurrentStackFrame { get; set; }

        IDebugStackFrame2 TopMostStackFrame { get; }

        uint GetDebuggerOption(DEBUGGER_OPTIONS option);

        void SetDebuggerOption(DEBUGGER_OPTIONS option, uint value);

        void GetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, out string value);

        void SetDebuggerStringOption(DEBUGGER_STRING_OPTIONS option, string value);
    }
}

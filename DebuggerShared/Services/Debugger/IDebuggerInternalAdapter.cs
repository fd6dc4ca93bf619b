using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Debugger
{
    /// <summary>The Visual Studio debugger's own (internal) view of where the user is: the selected and the top-most frame.</summary>
    public interface IDebuggerInternalAdapter
    {
        IDebugStackFrame2 CurrentStackFrame { get; set; }

        IDebugStackFrame2 TopMostStackFrame { get; }
    }
}

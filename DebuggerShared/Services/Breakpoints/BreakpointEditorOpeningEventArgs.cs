
namespace DebuggerShared.Services
{
    /// <summary>A breakpoint editor is about to open on a breakpoint.</summary>
    public class BreakpointEditorOpeningEventArgs<TBreakpointInfo> : System.EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        public BreakpointEditorOpeningEventArgs(TBreakpointInfo info)
        {
            Info = info;
        }

        public TBreakpointInfo Info { get; private set; }
    }
}

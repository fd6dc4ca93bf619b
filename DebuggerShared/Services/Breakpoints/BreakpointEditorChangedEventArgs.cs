
namespace DebuggerShared.Services
{
    /// <summary>A breakpoint editor moved, resized or closed: where it stands on screen and the breakpoint it shows.</summary>
    public class BreakpointEditorChangedEventArgs<TBreakpointInfo> : System.EventArgs where TBreakpointInfo : BreakpointInfoBase
    {
        public BreakpointEditorChangedEventArgs(double top, double left, double height, double width, TBreakpointInfo info)
        {
            Top = top;
            Left = left;
            Height = height;
            Width = width;
            Info = info;
        }

        public TBreakpointInfo Info { get; private set; }
        public double Top { get; private set; }
        public double Left { get; private set; }
        public double Height { get; private set; }
        public double Width { get; private set; }
    }
}

using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>A document window (its frame) that something happened to.</summary>
    public class DocumentWindowArgs : System.EventArgs
    {
        public DocumentWindowArgs(IVsWindowFrame frame)
        {
            Frame = frame;
        }

        public IVsWindowFrame Frame { get; }
    }
}

using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services.EventArgs
{
    /// <summary>The caret moved in a code editor: the editor, and where the caret is now.</summary>
    public class CaretPositionEventArgs : System.EventArgs
    {
        public CaretPositionEventArgs(IVsTextView view, DebuggerPosition newPosition)
        {
            View = view;
            NewPosition = newPosition;
        }

        public IVsTextView View { get; }

        public DebuggerPosition NewPosition { get; }
    }
}

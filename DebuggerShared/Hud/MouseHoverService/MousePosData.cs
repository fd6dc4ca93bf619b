using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.MouseHoverService
{
    /// <summary>Where the mouse rests over code: the editor and the offset of the character under it.</summary>
    public class MousePosData
    {
        public MousePosData(ITextView view, int position)
        {
            View = view;
            Position = position;
        }

        public ITextView View { get; }

        public int Position { get; }
    }
}

using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.MouseHoverService
{
    /// <summary>Acts when the mouse rests over code in a C# editor (each export is called by <see cref="MouseHoverOverCodeListener"/>).</summary>
    public interface IMouseHoverOverCodeHandler
    {
        void OnMouseMove(MousePosData mouseMove, int position, SyntaxToken token, IWpfTextView view);
    }
}

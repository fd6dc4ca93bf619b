using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud
{
    /// <summary>A HUD feature that may show an annotation above the line of a node (so others can make room for it).</summary>
    public interface IAnnotationAboveLineObserver
    {
        bool HasAnnotationAboveLine(SyntaxNode syntaxNode);
    }
}

using Microsoft.CodeAnalysis;
using Image = System.Windows.Controls.Image;

namespace DebuggerShared.Visualizer.Glyph
{
    /// <summary>The icon that stands for a symbol (in completion lists and in the watch tree).</summary>
    public interface IGlyphProvider
    {
        Image GetGlyph(ISymbol symbol);
    }
}

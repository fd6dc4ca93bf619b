using Microsoft.CodeAnalysis;
using Image = System.Windows.Controls.Image;

namespace DebuggerShared.Visualizer.Glyph
{
    /// <summary>The icon that stands for a symbol (in completion lists and in the watch tree).</summary>
    public interface IGlyphProvider
    {
        Image GetGlyph(ISymbol symbol);

        /// <summary>The icon of a watch value that tells nothing more of itself.</summary>
        Image DefaultGlyph { get; }

        /// <summary>The icon of a custom expression the user added to a type in the watch tree.</summary>
        Image GetCustomExpressionImage();
    }
}

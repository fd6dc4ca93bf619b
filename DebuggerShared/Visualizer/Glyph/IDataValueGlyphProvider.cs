using Image = System.Windows.Controls.Image;

namespace DebuggerShared.Visualizer.Glyph
{
    /// <summary>A watch value that picks its own icon from the glyph provider (a value without one gets the default icon).</summary>
    public interface IDataValueGlyphProvider
    {
        Image GetGlyph(IGlyphProvider glyphProvider);
    }
}

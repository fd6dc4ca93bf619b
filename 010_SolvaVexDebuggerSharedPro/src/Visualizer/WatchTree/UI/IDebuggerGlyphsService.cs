using Image = System.Windows.Controls.Image;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    /// <summary>The icon shown before a watch tree node: its value's icon, or the custom expression icon.</summary>
    public interface IDebuggerGlyphsService
    {
        Image GetImage(WatchTreeNode node);
    }
}

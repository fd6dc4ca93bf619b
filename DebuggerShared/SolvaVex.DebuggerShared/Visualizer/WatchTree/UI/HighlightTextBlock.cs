using System.Windows.Controls;

namespace SolvaVex.DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>The text block that shows a watch value while it is not edited (the displayer part of <c>TextBlockWithCodeEditingMode</c>).</summary>
    public class HighlightTextBlock : TextBlock
    {
    }
}

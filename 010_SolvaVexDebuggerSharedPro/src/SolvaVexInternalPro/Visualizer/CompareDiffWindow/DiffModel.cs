/*
 * First-pass diff result: the model, its colouring mode, and whether it covers both full texts.
 */
using DiffPlex.DiffBuilder.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    public class DiffModel
    {
        public SideBySideDiffModel Model { get; set; }

        public ColorizingMode  ColorizingMode{ get; set; }

        public bool IsDocumentFullyLoaded { get; set; }
    }
}

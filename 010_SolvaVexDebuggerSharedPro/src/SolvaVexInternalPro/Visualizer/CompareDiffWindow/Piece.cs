/*
 * Holds one coloured range of a line for DiffColorizing: document offsets, text, brush, DiffPart
 * and side.
 */
using System.Windows.Media;
using SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    public class Piece
    {
        public Brush PieceBrush { get; set; }
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public DiffColorizing.DiffPart DiffPartAction { get; set; }
        public string Text { get; set; }
        public bool IsLeftSideDocumentChunk { get; set; }

        public override string ToString()
        {
            return
                $"chank {Text}, start position {StartPosition}, end position {EndPosition} brush type {DiffPartAction} is old document {IsLeftSideDocumentChunk}";
        }

        /// <summary>
        /// Chunks merge only when this one ends exactly where the other starts, for example end 13
        /// and start 13, and their actions match; brush, text and side are not compared.
        /// </summary>
        public bool IsSameChunk(Piece chunk)
        {
            return EndPosition == chunk.StartPosition &&
                   DiffPartAction == chunk.DiffPartAction;
        }
    }
}

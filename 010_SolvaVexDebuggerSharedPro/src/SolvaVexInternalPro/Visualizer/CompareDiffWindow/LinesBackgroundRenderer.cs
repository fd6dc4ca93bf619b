using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using DiffPlex.DiffBuilder.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    /// <summary>
    /// Paints full-width backgrounds for changed and padding lines, reading only the lines
    /// currently visible.
    /// </summary>
    public class LinesBackgroundRenderer : IBackgroundRenderer
    {
        private readonly SideBySideDiffModel _edits;
        private readonly Brush _changedBackGroundColor;
        private readonly Brush _insertedBlankLineColor;
        private readonly bool _isLeftSide;

        public LinesBackgroundRenderer(SideBySideDiffModel edits, bool isLeftSide)
        {
            _isLeftSide = isLeftSide;
            _edits = edits;
            _changedBackGroundColor = new SolidColorBrush(Color.FromRgb(252, 230, 230));
            _insertedBlankLineColor = Brushes.LightGray;
        }

        #region IBackgroundRenderer implementation

        public KnownLayer Layer => KnownLayer.Background;

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            // Perform for all lines in text or do only for the visible lines? First variant is not possible that easily, because of usage of lines in DiffPlex library...
            /* 1. For the incomming diffplex's left or right pane we need a line-by-line index, so we can call 
                   ColorLineBackgroundIfTextChanged(textView, drawingContext, _edits.OldText.Lines[0]) directly in a for loop
               2. Else, we have to do it here in each paint cycle for each visible line.
            */

            ColorLineBackgroundIfTextChanged(textView, drawingContext, _isLeftSide ? _edits.OldText.Lines : _edits.NewText.Lines);
        }

        //We can only provide the backgroud for all visible lines,
        //because of the line transformer is settet up after the background renderer was invoked, so OldText.Lines is Empty (count = 0).
        private void ColorLineBackgroundIfTextChanged(TextView textView, DrawingContext drawingContext,
            List<DiffPiece> diffPieces)
        {
            // VisualLines is valid only after EnsureVisualLines, because Draw can run before the
            // layout pass.
            textView.EnsureVisualLines();
            foreach (var line in textView.VisualLines)
            {
                // An empty pane list draws nothing.
                if (diffPieces.Count == 0)
                {
                    break;
                }

                // Wrapped or folded visual lines are keyed by their first document line. That
                // line's number must not exceed the pane count.
                var diffPiece = diffPieces[line.FirstDocumentLine.LineNumber - 1];

                if (diffPiece.Type == ChangeType.Unchanged)
                {
                    continue;
                }

                var brush = GetBrushByChangeType(diffPiece.Type);
                ColorLineBackground(textView, drawingContext, line, brush);
            }
        }

        private void ColorLineBackground(TextView textView, DrawingContext drawingContext, VisualLine line, Brush brush)
        {
            var segment = new TextSegment()
            {
                StartOffset = line.FirstDocumentLine.Offset,
                EndOffset = line.LastDocumentLine.EndOffset
            };

            // The border uses the fill brush, so its edges blend into the fill.
            var borderPen = new Pen(brush, 1.0);
            // BackgroundGeometryBuilder helps to create a correct rectangle, taken from: https://stackoverflow.com/a/19460217
            foreach (var rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, segment))
            {
                // Current width of textView content decreases on every keystroke
                var wholeCurrentLineWidth = textView.ScrollOffset.X + textView.RenderSize.Width;
                drawingContext.DrawRectangle(brush, borderPen,
                    new Rect(rect.Location, new Size(wholeCurrentLineWidth, rect.Height)));
            }
        }

        /// <summary>
        /// Callers filter out Unchanged first. Modified, Inserted and Deleted share the pink brush,
        /// Imaginary padding lines are gray, and anything else throws.
        /// </summary>
        private Brush GetBrushByChangeType(ChangeType changeType)
        {
            Brush brush;
            switch (changeType)
            {
                case ChangeType.Modified:
                case ChangeType.Inserted:
                case ChangeType.Deleted:
                    brush = _changedBackGroundColor;
                    break;
                case ChangeType.Imaginary:
                    brush = _insertedBlankLineColor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return brush;
        }        

        #endregion
    }
}

/*
 * Colours changed characters in one compare editor as an AvalonEdit line transformer. For each
 * document line it takes the DiffPiece at the same index from OldText or NewText, chosen by the
 * side flag. Only in Deep mode, and only for Modified lines, it walks the sub-pieces, recursing
 * into Modified ones, to collect offset ranges of changed text. Adjacent ranges are merged, and
 * each resulting Piece is painted with the red foreground brush.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Media;
using DiffPlex.DiffBuilder.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.CompareDiffWindow
{
    public class DiffColorizing : DocumentColorizingTransformer
    {
        private readonly SideBySideDiffModel _edits;
        private readonly bool _leftSide;
        private SolidColorBrush _modifiedWordBrush;
        /// <summary>
        /// Only WordAdded is assigned in this class, so every collected Piece carries the same
        /// action.
        /// </summary>
        public enum DiffPart
        {
            LineAdded,
            LineRemoved,
            WordAdded,
            WordRemoved,
            NoPartAction,
            Modified
        }

        private readonly ColorizingMode _mode;

        public DiffColorizing(SideBySideDiffModel edits, bool leftSide, ColorizingMode mode)
        {
            _mode = mode;
            _edits = edits;
            _leftSide = leftSide;
            InitBrushes();
        }

        private void InitBrushes()
        {
            _modifiedWordBrush = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        }

        /// <summary>
        /// Left lines come from OldText and right lines from NewText, matching how CompareWindow
        /// fills each editor.
        /// </summary>
        protected override void ColorizeLine(DocumentLine line)
        {
            if (_leftSide)
            {
                InternalColorizeLine(line, _edits.OldText.Lines);
            }
            else
            {
                InternalColorizeLine(line, _edits.NewText.Lines);
            }
        }

        private void InternalColorizeLine(DocumentLine line, List<DiffPiece> pieces)
        {
            // Shallow mode leaves every line uncoloured.
            if (_mode == ColorizingMode.Deep)
            {
                PerformDeepColorizing(line, pieces);
            }
        }

        private void PerformDeepColorizing(DocumentLine line, List<DiffPiece> pieces)
        {
            if (line.LineNumber - 1 >= pieces.Count)
            {
                return;
            }

            var diffPiece = pieces[line.LineNumber - 1];

            if (diffPiece.Type == ChangeType.Unchanged)
            {
                return;
            }
            Colorize(line, diffPiece);
        }

        private void Colorize(DocumentLine line, DiffPiece edit)
        {
            // Inserted, Deleted and Imaginary lines get no word colouring; only Modified lines are
            // broken down.
            if (edit.Type != ChangeType.Modified)
            {
                return;
            }

            List<Piece> chunks = new List<Piece>();
            ColorizeModifiedSubPieces(line, edit, chunks);
            // GetMergedChunks reads chunks[0], so an empty list must return before it.
            if (chunks.Count <= 0)
            {
                return;
            }

            chunks = GetMergedChunks(chunks);
            ColorLineByChunks(chunks);
        }

        private void ColorLineByChunks(IEnumerable<Piece> chunks)
        {
            foreach (var chunk in chunks)
            {
                var currentChunk = chunk;
                // ChangeLinePart runs the action for the visual elements between the two document
                // offsets; the local copy gives each lambda its own chunk.
                ChangeLinePart(currentChunk.StartPosition, currentChunk.EndPosition,
                    (VisualLineElement element) => { element.TextRunProperties.SetForegroundBrush(currentChunk.PieceBrush); });
            }
        }

        /// <summary>
        /// Folds a chunk into the previous result when IsSameChunk holds, keeping the earlier
        /// start, the later end and the joined text. For example, [10,13) "abc" and [13,15) "de"
        /// become [10,15) "abcde", while a following [16,18) stays separate.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private List<Piece> GetMergedChunks(List<Piece> chunks)
        {
            var numberOfChunks = chunks.Count;
            var resultList = new List<Piece> {chunks[0]};
            for (int i = 1; i < numberOfChunks; i++)
            {
                var lastInResultList = resultList.Last();
                var tempChunk = chunks[i];
                if (lastInResultList.IsSameChunk(tempChunk))
                {
                    // Seems to have exactly the same metadata like the temp chunk. Hence, combine both chunks.
                    resultList.Remove(lastInResultList);
                    resultList.Add(new Piece
                    {
                        IsLeftSideDocumentChunk = lastInResultList.IsLeftSideDocumentChunk,
                        Text = lastInResultList.Text + tempChunk.Text,
                        DiffPartAction = lastInResultList.DiffPartAction,
                        PieceBrush = lastInResultList.PieceBrush,
                        StartPosition = lastInResultList.StartPosition,
                        EndPosition = tempChunk.EndPosition
                    });
                }
                else
                {
                    resultList.Add(tempChunk);
                }
            }

            return resultList;
        }

        private void ColorizeModifiedSubPieces(DocumentLine line, DiffPiece edit, List<Piece> chunks)
        {
            ColorizeModifiedSubPieces(line, edit, chunks, 0);
        }

        /// <summary>
        /// The cursor is advanced before the checks, so it marks the end of the current sub-piece,
        /// and that sub-piece's start is the cursor minus its length; unchanged, imaginary and
        /// whitespace-only sub-pieces still move it. For example, starting at 0 with "int "
        /// unchanged and "x" inserted, the cursor reaches 4 and then 5, and "x" is searched from 4.
        /// </summary>
        private void ColorizeModifiedSubPieces(DocumentLine line, DiffPiece edit, List<Piece> chunks, int startPosition)
        {
            var fullTextCursorPosition = startPosition;
            var text = CurrentContext.Document.GetText(line);
            foreach (var subEdit in edit.SubPieces)
            {
                fullTextCursorPosition = subEdit.Text != null
                    ? fullTextCursorPosition + subEdit.Text.Length
                    : fullTextCursorPosition;

                if ((subEdit.Type != ChangeType.Imaginary && subEdit.Type != ChangeType.Unchanged)
                 && !string.IsNullOrWhiteSpace(subEdit.Text))
                {
                    if (subEdit.Type == ChangeType.Modified)
                    {
                        // To find insert- or delete positions we need to go deeper...
                        ColorizeModifiedSubPieces(line, subEdit, chunks, fullTextCursorPosition - subEdit.Text.Length);
                    }
                    else
                    {
                        // Character modifications will be colored here...
                        var wordIndex = text.IndexOf(subEdit.Text, fullTextCursorPosition - subEdit.Text.Length, StringComparison.Ordinal);
                        
                        var brush = _modifiedWordBrush;
                        var startOffset = line.Offset + wordIndex;
                        var endOffset = startOffset + subEdit.Text.Length;
                        chunks.Add(new Piece
                        {
                            IsLeftSideDocumentChunk = _leftSide,
                            Text = subEdit.Text,
                            PieceBrush = brush,
                            DiffPartAction = DiffPart.WordAdded,
                            StartPosition = startOffset,
                            EndPosition = endOffset
                        });
                    }
                }
            }
        }
    }
}

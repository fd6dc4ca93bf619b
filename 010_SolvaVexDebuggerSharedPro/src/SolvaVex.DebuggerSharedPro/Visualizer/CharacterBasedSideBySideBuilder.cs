using System;
using System.Collections.Generic;
using System.Linq;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using DiffPlex.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer
{
    /// <summary>
    /// A side-by-side diff that goes one level deeper than DiffPlex's <see cref="SideBySideDiffBuilder"/>:
    /// lines are compared, a changed line is split into words, and a changed word into characters, so that
    /// the compare window (Deep colorizing) and the watch tree can mark the very characters that differ.
    /// </summary>
    public class CharacterBasedSideBySideBuilder : ISideBySideDiffBuilder
    {
        private static readonly char[] WordSeparators = { ' ', '\t', '.', '(', ')', '{', '}', ',', '!', '?', ';', ':', '"', '[', ']' };

        private delegate ChangeType PieceBuilder(string oldText, string newText, List<DiffPiece> oldPieces, List<DiffPiece> newPieces);

        private readonly IDiffer _differ;

        public CharacterBasedSideBySideBuilder(IDiffer differ)
        {
            _differ = differ ?? throw new ArgumentNullException(nameof(differ));
        }

        public SideBySideDiffModel BuildDiffModel(string oldText, string newText)
        {
            if (oldText == null) throw new ArgumentNullException(nameof(oldText));
            if (newText == null) throw new ArgumentNullException(nameof(newText));

            var model = new SideBySideDiffModel();
            var lineDiffs = _differ.CreateLineDiffs(oldText, newText, true);
            BuildDiffPieces(lineDiffs, model.OldText.Lines, model.NewText.Lines, BuildWordDiffPieces);
            return model;
        }

        private ChangeType BuildWordDiffPieces(string oldText, string newText, List<DiffPiece> oldPieces, List<DiffPiece> newPieces)
        {
            var wordDiffs = _differ.CreateWordDiffs(oldText, newText, false, WordSeparators);
            return BuildDiffPieces(wordDiffs, oldPieces, newPieces, BuildCharacterDiffPieces);
        }

        private ChangeType BuildCharacterDiffPieces(string oldText, string newText, List<DiffPiece> oldPieces, List<DiffPiece> newPieces)
        {
            var characterDiffs = _differ.CreateCharacterDiffs(oldText, newText, false);
            return BuildDiffPieces(characterDiffs, oldPieces, newPieces, null);
        }

        private static ChangeType BuildDiffPieces(DiffResult diffResult, List<DiffPiece> oldPieces, List<DiffPiece> newPieces, PieceBuilder subPieceBuilder)
        {
            int aPos = 0;
            int bPos = 0;

            foreach (var diffBlock in diffResult.DiffBlocks)
            {
                while (bPos < diffBlock.InsertStartB && aPos < diffBlock.DeleteStartA)
                {
                    oldPieces.Add(new DiffPiece(diffResult.PiecesOld[aPos], ChangeType.Unchanged, aPos + 1));
                    newPieces.Add(new DiffPiece(diffResult.PiecesNew[bPos], ChangeType.Unchanged, bPos + 1));
                    aPos++;
                    bPos++;
                }

                int i = 0;
                for (; i < Math.Min(diffBlock.DeleteCountA, diffBlock.InsertCountB); i++)
                {
                    var oldPiece = new DiffPiece(diffResult.PiecesOld[i + diffBlock.DeleteStartA], ChangeType.Deleted, aPos + 1);
                    var newPiece = new DiffPiece(diffResult.PiecesNew[i + diffBlock.InsertStartB], ChangeType.Inserted, bPos + 1);

                    if (subPieceBuilder != null)
                    {
                        var subType = subPieceBuilder(oldPiece.Text, newPiece.Text, oldPiece.SubPieces, newPiece.SubPieces);
                        oldPiece.Type = newPiece.Type = subType == ChangeType.Unchanged ? ChangeType.Unchanged : ChangeType.Modified;
                    }

                    oldPieces.Add(oldPiece);
                    newPieces.Add(newPiece);
                    aPos++;
                    bPos++;
                }

                if (diffBlock.DeleteCountA > diffBlock.InsertCountB)
                {
                    for (; i < diffBlock.DeleteCountA; i++)
                    {
                        oldPieces.Add(new DiffPiece(diffResult.PiecesOld[i + diffBlock.DeleteStartA], ChangeType.Deleted, aPos + 1));
                        newPieces.Add(new DiffPiece());
                        aPos++;
                    }
                }
                else
                {
                    for (; i < diffBlock.InsertCountB; i++)
                    {
                        newPieces.Add(new DiffPiece(diffResult.PiecesNew[i + diffBlock.InsertStartB], ChangeType.Inserted, bPos + 1));
                        oldPieces.Add(new DiffPiece());
                        bPos++;
                    }
                }
            }

            while (bPos < diffResult.PiecesNew.Length && aPos < diffResult.PiecesOld.Length)
            {
                oldPieces.Add(new DiffPiece(diffResult.PiecesOld[aPos], ChangeType.Unchanged, aPos + 1));
                newPieces.Add(new DiffPiece(diffResult.PiecesNew[bPos], ChangeType.Unchanged, bPos + 1));
                aPos++;
                bPos++;
            }

            return oldPieces.Concat(newPieces).Any(p => p.Type != ChangeType.Unchanged) ? ChangeType.Modified : ChangeType.Unchanged;
        }
    }
}

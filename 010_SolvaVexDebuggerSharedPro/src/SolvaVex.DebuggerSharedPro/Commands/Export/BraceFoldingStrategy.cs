/*
 * Computes fold regions for brace-delimited text in one character scan, using a stack of
 * opening-brace offsets, and feeds the result to an AvalonEdit FoldingManager. UpdateFoldings
 * calls the out-parameter overload, which always reports -1 as the first error offset and
 * delegates to the ITextSource scan. The brace characters can be set, and they default to curly
 * braces.
 */
using System;
using System.Collections.Generic;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class BraceFoldingStrategy
    {
        public char OpeningBrace { get; set; }

        public char ClosingBrace { get; set; }

        public BraceFoldingStrategy()
        {
            OpeningBrace = '{';
            ClosingBrace = '}';
        }

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            IEnumerable<NewFolding> newFoldings = CreateNewFoldings(document, out firstErrorOffset);
            // Replaces the manager's foldings with the fresh scan, where -1 tells
            // FoldingManager.UpdateFoldings that there is no parse error.
            manager.UpdateFoldings(newFoldings, firstErrorOffset);
        }

        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            firstErrorOffset = -1;
            return CreateNewFoldings(document);
        }

        /// <summary>
        /// Create <see cref="NewFolding"/>s for the specified document.
        /// </summary>
        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            List<NewFolding> newFoldings = new List<NewFolding>();

            // Holds the offsets of braces still open, so each closing brace pairs with the most
            // recent unmatched opening one.
            Stack<int> startOffsets = new Stack<int>();
            // The start offset of the current line, one past the last CR or LF seen.
            int lastNewLineOffset = 0;
            char openingBrace = this.OpeningBrace;
            char closingBrace = this.ClosingBrace;
            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);
                if (c == openingBrace)
                {
                    startOffsets.Push(i);
                }
                else if (c == closingBrace && startOffsets.Count > 0)
                {
                    // The Count check skips closing braces when nothing is open, and braces still
                    // open at the end produce no folding.
                    int startOffset = startOffsets.Pop();
                    // don't fold if opening and closing brace are on the same line
                    if (startOffset < lastNewLineOffset)
                    {
                        // For '{', newline, '}', the newline at offset 1 sets lastNewLineOffset to
                        // 2, so popping 0 at i=2 gives a folding from 0 to 3 that includes the
                        // closing brace. For "{}" the check is 0 < 0, so no folding is made.
                        newFoldings.Add(new NewFolding(startOffset, i + 1));
                    }
                }
                else if (c == '\n' || c == '\r')
                {
                    // In CRLF both characters update the offset, and the LF sets it last, which is
                    // still the start of the next line.
                    lastNewLineOffset = i + 1;
                }
            }
            // Inner pairs close first and are added first, so sorting by start offset restores
            // document order.
            newFoldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return newFoldings;
        }
    }
}

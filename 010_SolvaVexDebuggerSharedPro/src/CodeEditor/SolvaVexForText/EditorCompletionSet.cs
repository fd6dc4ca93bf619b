/*
 * Builds the completion list for an editor content type, picks which entry is preselected, and
 * writes the chosen entry back into the buffer. The constructor turns each available symbol into
 * an item, collapses items with the same display text and sorts them by display text.
 * SelectBestMatch reads the text under the tracking span and keeps the items whose symbol name
 * starts with it, ignoring case. It folds those items pairwise through FindBestMatch, which breaks
 * ties with a case-sensitive check. ApplyToTargetText then edits the buffer with the selected
 * item, wrapping explicit interface members in a cast.
 */
using System;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common;
using static System.StringComparison;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    public class EditorCompletionSet : CompletionSet
    {
        private readonly ITrackingSpan _applicableTo;
        private readonly CompletionData _completionData;

        /// <summary>
        /// The moniker and the display name are both the content type's name, and no completion
        /// builders are passed.
        /// </summary>
        public EditorCompletionSet(EditorContentType contentType, ITrackingSpan applicableTo, CompletionData completionData,
            Func<ISymbol, Completion> convertSymbolToItem) : base(contentType.TypeName, contentType.TypeName,
            applicableTo,
            completionData.AvailableSymbols.Select(convertSymbolToItem).DistinctBy(item => item.DisplayText).OrderBy(item => item.DisplayText),
            null)
        {
            _applicableTo = applicableTo;
            _completionData = completionData;
        }

        public override void SelectBestMatch()
        {
            var stringToComplete = _applicableTo.GetText(_applicableTo.TextBuffer.CurrentSnapshot);

            // With no match, DefaultIfEmpty yields a single null, Aggregate returns it, and the
            // current selection is left as it was. With exactly one match, Aggregate returns that
            // item without calling FindBestMatch.
            var bestMatch = Completions.OfType<Completion>().Where(c => CompletionUtils.GetSymbolName(c).StartsWith(stringToComplete, OrdinalIgnoreCase)).DefaultIfEmpty().Aggregate(
                (lastKnownBestMatch, current) => FindBestMatch(lastKnownBestMatch, current, stringToComplete));

            if (bestMatch != null)
            {
                SelectionStatus = new CompletionSelectionStatus(bestMatch, true, true);
            }
        }

        private Completion FindBestMatch(Completion lastKnownBestMatch, Completion current,
            string stringToComplete)
        {
            // A positive score takes current, a negative one keeps the earlier best, and zero goes
            // to the case-sensitive tie-break. Because the items are sorted, an earlier item
            // survives every tie the tie-break does not decide.
            var matchingScore = CompletionUtils.CompareTo(current, lastKnownBestMatch);
            if (matchingScore == 0)
            {
                return FindBestMatchBasedOnCaseSensitiveComparisonToText(current, lastKnownBestMatch, stringToComplete);
            }
            if (matchingScore > 0)
            {
                return current;
            }
            return lastKnownBestMatch;
        }

        private static Completion FindBestMatchBasedOnCaseSensitiveComparisonToText(Completion current, Completion lastKnownBestMatch, string stringToComplete)
        {
            // Current wins if, at any typed position, its name has exactly the typed character and
            // the earlier best's name does not. For typed "ab", "abD" beats "AbC" because at index
            // 0 only the former has 'a'. Both names passed the case-insensitive prefix filter, so
            // each is at least as long as the typed text.
            var anyMatches = stringToComplete.Where(
                (t, charIndex) =>
                    CompletionUtils.GetSymbolName(current)[charIndex] == t && ! (CompletionUtils.GetSymbolName(lastKnownBestMatch)[charIndex] == t)).Any();
            if (anyMatches)
            {
                return current;
            }
            return lastKnownBestMatch;
        }

        public void ApplyToTargetText(ITextBuffer textBuffer)
        {
            // When no completion is selected, the buffer is not edited.
            var selectedCompletion = SelectionStatus.MapFromValue(status => status.Completion).ValueOrDefault();
            if (selectedCompletion != null)
            {
                var edit = textBuffer.CreateEdit();
                var spanToReplace = _applicableTo.GetSpan(textBuffer.CurrentSnapshot);
                if (CompletionUtils.GetIsExplicitImplementation(selectedCompletion))
                {
                    // For the insertion text "IList.Count", the text before the last dot gives the
                    // cast prefix "((IList)". The next line skips that prefix and its dot, leaving
                    // "Count".
                    var listExplCast = $"(({selectedCompletion.InsertionText.Substring(0, selectedCompletion.InsertionText.LastIndexOf('.'))})";
                    var explString = selectedCompletion.InsertionText.Substring(listExplCast.Length - 2);
                    // The cast goes at the start of the child expression that contains the
                    // completion position, shifted by where the target text first occurs,
                    // ordinally, in the buffer.
                    var located = textBuffer.CurrentSnapshot.GetText().IndexOf(_completionData.TargetText, StringComparison.Ordinal);
                    var startOfNameToComplete = _completionData.TargetExpression.ChildThatContainsPosition(_completionData.PositionInTargetText).SpanStart;
                    var cursorLocationInEditor = located + startOfNameToComplete;
                    // All three changes belong to one edit, so their positions refer to the
                    // snapshot the edit was created on. They take effect together at Apply.
                    edit.Insert(cursorLocationInEditor, listExplCast);
                    edit.Insert(spanToReplace.Start, ")");
                    edit.Replace(spanToReplace, explString);
                }
                else
                {
                    edit.Replace(spanToReplace, selectedCompletion.InsertionText);
                }
                edit.Apply();
            }
        }
    }
}

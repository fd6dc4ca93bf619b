/*
 * Lets completion work on text in which each "[obj]" placeholder is replaced by a cast expression.
 * One method builds that replacement. The other maps a position in the buffer text to the same
 * spot in the replaced text, by counting the placeholders before it and adding the length
 * difference for each one.
 */
using Microsoft.VisualStudio.Language.Intellisense;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Editor
{
    public static class EditorObjKeywordExtensions
    {
        private const string ObjKeyword = "[obj]";
        private const string CastedVariableExpressionPrefix = "((";
        private const string CastedVariableExpressionSeparator = ")x)";

        public static string BuildObjKeywordSubstitution(this ICompletionSession session, string typeString)
        {
            // "(( ### type ### )x)"
            return CastedVariableExpressionPrefix + typeString + CastedVariableExpressionSeparator;
        }

        public static int GetIndexInStringAfterObjKeywordSubstitution(this ICompletionSession session,
            int originalIndex, string substitution)
        {
            int numPreviousObjKeywordCount = CountTheCustomExpressionAppearances(session, originalIndex);
            // Example: in "[obj].A + [obj].B" with substitution "((Foo)x)", index 16 (the B)
            // follows two placeholders, so it maps to 16 + 2 × 3 = 22.
            return originalIndex +
                numPreviousObjKeywordCount * (substitution.Length - ObjKeyword.Length);
        }
        
        /// <summary>
        /// Counts the amount of times the "[obj]" string appear in the text where it's index is before the given index
        /// </summary>
        /// <param name="session">The session</param>
        /// <param name="upToIndex">The index to count up to (exclusive)</param>
        private static int CountTheCustomExpressionAppearances(ICompletionSession session, int upToIndex)
        {
            const string stringToCount = ObjKeyword;
            
            int count = 0;
            int startIndex = 0;
            string text = session.TextView.TextBuffer.CurrentSnapshot.GetText();

            int index;
            // The search range ends at upToIndex, so only placeholders that end before it are
            // counted. Restarting after each match keeps matches from overlapping.
            while ((index = text.IndexOf(stringToCount, startIndex, upToIndex - startIndex,
                       System.StringComparison.CurrentCulture)) >= 0)
            {
                count++;
                startIndex = index + stringToCount.Length;
            }

            return count;
        }
    }
}

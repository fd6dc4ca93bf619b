/*
 * Drives search over indexed debug values and shows the results in a watch tree. Search returns
 * Lucene documents directly. SearchAndUpdateWatchTree and
 * ExpandHighlightAndUpdateTotalResultsInWatchTree push results into the tree supplied through
 * SetWatchTree. GoToPrevSearchItem and GoToNextSearchItem step through the hits for a search box.
 * It also exposes flags for indexing, completion and closure, a filter mode entered and left by
 * explicit calls, and conditional search with one boolean per result. Callbacks are invoked on
 * completion or cancellation.
 */
using Lucene.Net.Documents;
using SolvaVex.DebuggerShared.Pro.Search;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using System;
using System.Collections.Generic;


namespace SolvaVex.DebuggerSharedPro.Search
{
    public interface ISearchOrchestrator
    {
        bool IsSearchCompleted { get; set; }

        bool IsIndexed { get; set; }

        bool IsIndexedForLameSuggestions { get; set; }

        int SearchAndUpdateWatchTree(string text, bool expand = true);

        Document[] Search(string text);

        void ExpandHighlightAndUpdateTotalResultsInWatchTree(bool expand, int docs);

        /// <summary>
        /// Takes the search text, a depth level, whether to serialize only fields and properties,
        /// and whether to use a cache, and reports success as a bool.
        /// </summary>
        bool SearchWithSerialization(string searchText, int deepLevel, bool serializeOnlyFeildsAndProps, bool useCache);

        void IndexForLameSuggestions(int timeout, bool serializeOnlyFeildsAndProps);

        void UpdateSearchIndex(int newItem, int oldItem);

        void GoToPrevSearchItem(IntelliSearchBox searchBox);

        void GoToNextSearchItem(IntelliSearchBox searchBox);

        LuceneSearcher Searcher { get; }

        void ResetSearchIfInProgress();

        int SearchAndCountResults(string searchText);

        void QuitSearch(bool closeIndexer);

        /// <summary>
        /// OnSearchComplete and OnCancelSearch are settable delegate properties rather than events,
        /// so assigning one replaces any handler already set.
        /// </summary>
        EventHandler OnSearchComplete { get; set; }

        EventHandler OnCancelSearch { get; set; }

        /// <summary>
        /// Unlike the two callbacks above, this is a real event that takes multiple subscribers.
        /// </summary>
        event Action SearchingWithSerialization;

        bool IsSearchClosed { get; set; }

        bool IsInFilterMode { get; set; }

        void EnterFilterMode();

        void LeaveFilterMode(bool isNewSearch = false);

        bool DeferTreeRefresh{ get; set; }

        void SetWatchTree(WatchTree watchTree);

        ConditionSearchResult DoConditionalSearch(string text);

        IList<bool> ConditionalSearchResults { get; }
    }
}

/*
 * Runs text searches over a debugger watch tree. It builds an in-memory Lucene index of the tree's
 * values, either by serializing the tree or by walking debug properties a few levels down. It then
 * orders the hits by their position in the tree and expands and selects whichever hit the user
 * steps to. Each indexed document stores a comma-separated "Location" path of child positions from
 * the root; results are translated back into nodes through that path and cached by their 1-based
 * result number. Filter mode reveals every hit in batches driven by a dispatcher timer, while
 * conditional search mode bypasses the index and uses the tree's per-child boolean results.
 * SetWatchTree has to be called before most members, because they use the tree without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using Lucene.Net.Store;
using Lucene.Net.Documents;
using System.Threading.Tasks;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerShared.Pro.Search;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.Factory;
using Aga.Controls.Tree;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree;
using SolvaVex.Infrastructure.ExtensionMethods;
using static MoreLinq.Extensions.BatchExtension;

namespace SolvaVex.DebuggerSharedPro.Search
{
    /// <summary>
    /// With NonShared creation, MEF gives each importer its own instance, so each importer has its
    /// own index, tree and search state.
    /// </summary>
    [Export(typeof(ISearchOrchestrator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SearchOrchestrator : ObservableObject, ISearchOrchestrator
    {
        /// <summary>
        /// Holds the nodes expanded and marked as matches in filter mode. The set stops a node
        /// shared by several result paths from being processed twice, and LeaveFilterMode collapses
        /// exactly these nodes.
        /// </summary>
        private HashSet<WatchTreeNode> _filteredNodes = new HashSet<WatchTreeNode>();
        /// <summary>
        /// Maps a 1-based result number to its resolved node and is filled as results are visited.
        /// ResetMapping clears the IsSearchMatch flag on the old entries and replaces the
        /// dictionary on each new search and on quit.
        /// </summary>
        private Dictionary<int, WatchTreeNode> _indexToWatchTreeNodeMapping;
        private WatchTree _watchTree;
        /// <summary>
        /// Stored by PreSearch so that ResetSearchIfInProgress can run the same query again.
        /// </summary>
        private string _lastSearchString = null;

        public EventHandler OnSearchComplete { get; set; }
        public EventHandler OnCancelSearch { get; set; }
        public event Action SearchingWithSerialization;

        public bool IsIndexingFinished { get; set; } = false;

        public bool IsIndexed { get; set; } = false;

        public bool IsSearchClosed { get; set; } = false;

        public bool IsIndexedForLameSuggestions { get; set; } = false;

        public LuceneSearcher Searcher { get; set; }

        private bool _deferTreeRefresh = false;

        private bool _isSearchCompleted;

        private bool _isInFilterMode;

        private DispatcherTimer _filterTimer;

        /// <summary>
        /// Walks _searchResults in batches of 15 documents and is advanced once per timer tick.
        /// </summary>
        private IEnumerator<IEnumerable<Document>> _filterEnumerator;

        /// <summary>
        /// Last results of Search, already filtered by collection filter and sorted in tree order.
        /// The array is 0-based while result numbers are 1-based.
        /// </summary>
        private Document[] _searchResults;

        private bool _isInitialized;

        private WatchTreeNode _selectedNode;

        private int _selectedResultIndex;
        private RAMDirectory _ramDirectory;
        /// <summary>
        /// Location string of the root. Children append ",i", so "0,2,5" means the root's child at
        /// position 2, then that node's child at position 5.
        /// </summary>
        private const string RootLocation = "0";


        public bool IsInFilterMode
        {
            get => _isInFilterMode;
            set
            {
                _isInFilterMode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// One entry per root child saying whether the condition matched. UpdateSearchIndex counts
        /// only the true entries.
        /// </summary>
        public IList<bool> ConditionalSearchResults => _watchTree.ConditionalSearchResult;

        public bool IsSearchCompleted
        {
            get => _isSearchCompleted;
            set
            {
                _isSearchCompleted = value;
                RaisePropertyChanged();
            }
        }

        public bool DeferTreeRefresh
        {
            get => _deferTreeRefresh; set
            {
                _deferTreeRefresh = value;
                RaisePropertyChanged();
            }
        }

        private object searchLock = new object();


        public SearchOrchestrator()
        {
        }

        /// <summary>
        /// Runs the last query again with expansion when an index exists. The filter state is read
        /// first because PreSearch leaves filter mode, and it is then restored. A null or empty
        /// last query makes SearchAndUpdateWatchTree return 0.
        /// </summary>
        public void ResetSearchIfInProgress()
        {
            if (IsIndexed)
            {
                var isFilterMode = IsInFilterMode;

                SearchAndUpdateWatchTree(_lastSearchString, true);
                if (isFilterMode)
                    EnterFilterMode();
            }
        }

        /// <summary>
        /// newIndex is a 1-based result number, and 0 means nothing is selected. In conditional
        /// mode it picks the n-th true entry: with results [false,true,true] and newIndex 2,
        /// conditionalSearchIndex is 1, the second true sits at index 2, and Root.Children[2] is
        /// selected.
        /// </summary>
        public void UpdateSearchIndex(int newIndex, int oldIndex)
        {
            if (newIndex == 0)
            {
                return;
            }

            if (_watchTree.IsInConditionalSearchMode)
            {
                var conditionalSearchIndex = newIndex - 1;

                var desiredActualIndex = _watchTree.ConditionalSearchResult.Select((el, index) => (el, index)).Where(tuple => tuple.el == true)
                    .ElementAt(conditionalSearchIndex)
                    .index;
                ExpressionTreeNode node = _watchTree.Root.Children[desiredActualIndex];
                _watchTree.SelectNodeAsSearchMatch(node);
                return;
            }

            _selectedResultIndex = newIndex;
            // A cached node is selected directly; an uncached result number has its path resolved
            // and its ancestors expanded first.
            if (_indexToWatchTreeNodeMapping.TryGetValue(_selectedResultIndex, out var node2))
            {
                _selectedNode = node2;
                _watchTree.SelectNodeAsSearchMatch(_selectedNode);
            }
            else
            {
                ExpandAndHighlightSelectedSearchResult(_selectedResultIndex);
            }
            
        }

        public void GoToPrevSearchItem(IntelliSearchBox searchBox)
        {
            searchBox.DecreaseSearchIndex();
        }

        public void GoToNextSearchItem(IntelliSearchBox searchBox)
        {
            searchBox.IncreaseSearchIndex();
        }

        /// <summary>
        /// Moves the filtering-change subscription to the new tree so the previous tree no longer
        /// triggers reindexing.
        /// </summary>
        public void SetWatchTree(WatchTree watchTree)
        {
            if (_watchTree != null)
            {
                _watchTree.CollectionFilteringChanged -= OnCollectionFilteringChanged;
            }

            _watchTree = watchTree;
            _watchTree.CollectionFilteringChanged += OnCollectionFilteringChanged;
        }

        /// <summary>
        /// Changing the collection filter makes the MatchesCollectionFilter flags stored in the
        /// index stale, so a fresh index is forced.
        /// </summary>
        private void OnCollectionFilteringChanged(object sender, EventArgs e)
        {
            Initialize(forceInitialize: true);
        }

        /// <summary>
        /// Without forceInitialize this runs only once per instance. It closes the old searcher and
        /// directory, creates a new RAMDirectory-backed searcher and resets the state flags.
        /// IsIndexed stays false until SearchWithSerialization sets it.
        /// </summary>
        private void Initialize(bool forceInitialize = false)
        {
            if (!forceInitialize && _isInitialized)
            {
                return;
            }
            

            CloseSearcherAndDeleteOldIndexFile();
            Searcher = new LuceneSearcher(GetNewRamDirectory());
            Searcher.Indexer.Initialize();
            IsSearchClosed = false;
            _filteredNodes.Clear();
            IsIndexed = false;
            IsSearchCompleted = false;
            _isInitialized = true;
        }

        private void CloseSearcherAndDeleteOldIndexFile()
        {
            Searcher?.Close();
            DisposeOldDirectory(true);
        }

        private RAMDirectory GetNewRamDirectory()
        {
            _ramDirectory = new RAMDirectory();
            return _ramDirectory;
        }

        public void DisposeOldDirectory(bool async)
        {
            try
            {
                if (_ramDirectory == null)
                    return;

                if (!async)
                    _ramDirectory.Dispose();

                // The directory is captured in a local before Task.Run so that GetNewRamDirectory,
                // which reassigns _ramDirectory right after this call in Initialize, cannot make
                // the background task dispose the new directory. Any exception is swallowed.
                var directoryToDelete = _ramDirectory;

                Task.Run(() =>
                {
                    try
                    {
                        directoryToDelete.Dispose();
                    }
                    catch { }
                });
            }
            catch { }
        }

        /// <summary>
        /// Does nothing once the search is closed. It stops filter batching, cancels indexing,
        /// clears search and conditional state from the tree and raises OnCancelSearch.
        /// Serialization mode is left only when the indexer is kept. With closeIndexer the searcher
        /// is closed on a background task, and IsSearchClosed stays true until Initialize runs
        /// again.
        /// </summary>
        public void QuitSearch(bool closeIndexer)
        {
            if (IsSearchClosed)
            {
                return;
            }

            _filterTimer?.Stop();
            _filterEnumerator = null;
            Searcher?.Indexer.Cancel();
            IsSearchCompleted = true;
            if (!closeIndexer && _watchTree.IsInSerializationMode)
            {
                _watchTree.LeaveSerializationMode();
            }

            _watchTree.IsInSearchMode = false;
            _watchTree.LeaveConditionalSearchModeIfInIt();
            _watchTree.SelectNodeAsSearchMatch(null);
            ResetMapping();
            OnCancelSearch?.Invoke(this, EventArgs.Empty);

            if (closeIndexer)
            {
                IsSearchClosed = true;
                Task.Factory.StartNew(() =>
                {
                    Searcher?.Close();
                });
            }
        }

        /// <summary>
        /// Counts raw hits without the collection-filter check or ordering, but still applies
        /// PreSearch's side effects on filter mode and the mapping.
        /// </summary>
        public int SearchAndCountResults(string searchText)
        {
            PreSearch(searchText);
            return Searcher.Search(searchText).Count;
        }

        private void ResetMapping()
        {
            _indexToWatchTreeNodeMapping?.Values.ForEach(wtn => wtn.IsSearchMatch = false);
            _indexToWatchTreeNodeMapping = new Dictionary<int, WatchTreeNode>();
        }

        /// <summary>
        /// Returns 0 without searching when uninitialized or given empty text. Otherwise it
        /// publishes the total, and with expand it selects result 1.
        /// </summary>
        public int SearchAndUpdateWatchTree(string searchText, bool expand = true)
        {
            if (!_isInitialized || String.IsNullOrEmpty(searchText))
            {
                return 0;
            }

            Document[] results = Search(searchText);
            ExpandHighlightAndUpdateTotalResultsInWatchTree(expand, results.Length);
            return results.Length;
        }

        public void ExpandHighlightAndUpdateTotalResultsInWatchTree(bool expand, int docsNum)
        {
            _watchTree.TotalSearchResults = docsNum;
            if (expand)
            {
                ExpandAndHighlightSelectedSearchResult(1);
            }
        }

        /// <summary>
        /// The two string array contexts are skipped. Initialize is not forced here, so an existing
        /// index is reused.
        /// </summary>
        public void IndexForLameSuggestions(int timeout, bool serializeOnlyFeildsAndProps)
        {
            if (_watchTree.Context.In(SolvaVexContext.StringMapTwoDimensionalArray, SolvaVexContext.StringMultiDimensionalArray))
            {
                return;
            }
            Initialize();
            _watchTree.FillIndexes(Searcher.Indexer, timeout, serializeOnlyFeildsAndProps);
            IsIndexedForLameSuggestions = true;
        }

        /// <summary>
        /// With useCahce true it returns at once and reuses the existing index and search mode.
        /// Otherwise it forces a fresh index: string array contexts are indexed by walking debug
        /// properties, and other contexts by serializing the tree one level deeper than deepLevel.
        /// Every path returns true.
        /// </summary>
        private bool EnterSerializationMode(int deepLevel, bool serializeOnlyFeildsAndProps, bool useCahce)
        {
            if (useCahce)
                return true;
            Initialize(!useCahce);
            if (_watchTree.Context == SolvaVexContext.StringMapTwoDimensionalArray ||
                _watchTree.Context == SolvaVexContext.StringMultiDimensionalArray)
            {
                PerformSlowIndexing();
            }
            else
            {
                _watchTree.EnterSerializationMode(deepLevel + 1, Searcher.Indexer, serializeOnlyFeildsAndProps);
            }
            _watchTree.EnterSearchMode();

            return true;
        }

        /// <summary>
        /// Starts from the debug property of the first root value. If that value is not a
        /// DebugValue, the method returns without calling EndIndexing.
        /// </summary>
        private void PerformSlowIndexing()
        {
           var value = _watchTree.Root.Values.First().ObjectValue as DebugValue;
            if (value == null)
                return;
            SlowSearch(value.VsDebugProperty, _watchTree.Root);
            Searcher.Indexer.EndIndexing();
        }

        /// <summary>
        /// Indexes the root under "0", then descends. Depth 1 indexes the root's children, depth 2
        /// their children and depth 3 the next level; depth 4 returns at once, so three levels
        /// below the root are indexed.
        /// </summary>
        private void SlowSearch(IVsDebugPropertyAbstraction prop, WatchTreeNode watchTreeRoot)
        {
            string location = RootLocation;
            Searcher.Indexer.IndexDataInBackground((prop, location, watchTreeRoot.MatchesCollectionFilter));
            SlowSearchInternal(prop, watchTreeRoot, location, 1);
        }

        private void SlowSearchInternal(IVsDebugPropertyAbstraction prop, WatchTreeNode watchTreeRoot, string location, int depth)
        {
            if (depth > 3) return;
            var children = prop.GetDataMembersCollection(false).LoadAllMembers();
            for (int i = 0; i < children.Length; i++)
            {
                var child = children[i];
                string childLocation = $"{location},{i}";
                // Child i of the debug property is paired with watch tree child i, and each
                // document records that node's collection-filter flag.
                Searcher.Indexer.IndexDataInBackground((child, childLocation, watchTreeRoot.Children[i].MatchesCollectionFilter));
                SlowSearchInternal(child, watchTreeRoot.Children[i], childLocation, depth + 1);
            }
        }

        /// <summary>
        /// Initializes before the empty-text check, forcing a rebuild unless the cache is used.
        /// Empty text returns false; otherwise it clears the conditional column, raises
        /// SearchingWithSerialization, indexes, sets IsIndexed and shows the first result.
        /// </summary>
        public bool SearchWithSerialization(string searchText, int deepLevel, bool serializeOnlyFeildsAndProps, bool useCahce)
        {
            Initialize(!useCahce);
            if (String.IsNullOrEmpty(searchText))
            {
                return false;
            }
            _watchTree.RemoveBooleanRedXGreenVConditionalSearchColumn();

            SearchingWithSerialization?.Invoke();

            if (EnterSerializationMode(deepLevel, serializeOnlyFeildsAndProps, useCahce))
            {
                IsIndexed = true;
                SearchAndUpdateWatchTree(searchText);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaving filter mode as a new search clears the tree filter. The text is remembered and
        /// the cached result-to-node mapping is dropped.
        /// </summary>
        public void PreSearch(string searchText)
        {
            LeaveFilterMode(true);
            _lastSearchString = searchText;
            ResetMapping();
        }

        /// <summary>
        /// Keeps documents whose stored flag equals "True" (bool.ToString) and sorts them by
        /// Location in tree order.
        /// </summary>
        public Document[] Search(string searchText)
        {
            PreSearch(searchText);
            IEnumerable<Document> query = Searcher.Search(searchText);
            _searchResults = query
                                .Where(p => p.GetField("MatchesCollectionFilter").GetStringValue() == true.ToString())
                                .OrderBy(p => p.GetField("Location").GetStringValue(), new HierarchyComparer()).ToArray();
            return _searchResults;
        }

        /// <summary>
        /// Compares the integer segments numerically, so "0,9" sorts before "0,10", unlike string
        /// order. When one path is a prefix of the other, the shorter one sorts first: "0,2" versus
        /// "0,2,1" gives 2 - 3 = -1. Parents therefore precede their descendants in depth-first
        /// order.
        /// </summary>
        class HierarchyComparer : Comparer<string>
        {
            public override int Compare(string x, string y)
            {
                var xNumbers = x.Split(',').Select(int.Parse).ToArray();
                var yNumbers = y.Split(',').Select(int.Parse).ToArray();

                int minLength = Math.Min(xNumbers.Length, yNumbers.Length);

                for (int i = 0; i < minLength; i++)
                {
                    if (xNumbers[i] != yNumbers[i])
                    {
                        return xNumbers[i] - yNumbers[i];
                    }
                }

                return xNumbers.Length - yNumbers.Length;
            }
        }

        

        /// <summary>
        /// Takes only the result at 1-based searchIndex, via Skip(searchIndex - 1).Take(1), then
        /// resolves and caches its node. The finally block makes sure deferred refresh ends and
        /// OnSearchComplete fires even when resolving the path throws.
        /// </summary>
        private void ExpandAndHighlightSelectedSearchResult(int searchIndex)
        {
            var searchResultsToShow = _searchResults.Skip(searchIndex - 1).Take(1);
            if (searchResultsToShow.Any())
            {
                _watchTree.Root.Expand();
            }

            DeferTreeRefresh = true;

            int indexIter = searchIndex;
            
            try
            {
                foreach (var doc in searchResultsToShow)
                {
                    ExpandMemberAtLocation(doc.GetField("Location").GetStringValue(), indexIter++);
                }

                if (_indexToWatchTreeNodeMapping.Any())
                {
                    _selectedResultIndex = searchIndex;
                    _selectedNode = _indexToWatchTreeNodeMapping[_selectedResultIndex];
                }
            }
            finally
            {
                UpdateTree(_indexToWatchTreeNodeMapping.Any());
            }
        }

        /// <summary>
        /// Ends deferred refresh and notifies listeners first, then marks the chosen node as the
        /// current match.
        /// </summary>
        private void UpdateTree(bool shouldSelectItem)
        {
            DeferTreeRefresh = false;
            OnSearchComplete?.Invoke(null, EventArgs.Empty);
            if (shouldSelectItem)
                _watchTree.SelectNodeAsSearchMatch(_selectedNode);
        }

        /// <summary>
        /// The root location maps straight to the root. Otherwise the leading "0" is skipped, and
        /// intermediate segments are resolved and expanded. The last segment is resolved and cached
        /// but not expanded: for "0,2,5", child 2 is expanded and its child 5 is stored under
        /// selectedIndex.
        /// </summary>
        private void ExpandMemberAtLocation(string location, int selectedIndex)
        {
            if (location == RootLocation)
            {
                _indexToWatchTreeNodeMapping[selectedIndex] = _watchTree.Root;
                return;
            }

            var locations = location.Split(',');
            WatchTreeNode currentParent = _watchTree.Root;
            foreach (string index in locations.Take(locations.Length - 1).Skip(1))
            {
                currentParent = FindMemberAtIndex(currentParent, int.Parse(index));
                currentParent.Expand();
            }

            int expandedIndex = int.Parse(locations.Last());
            currentParent = FindMemberAtIndex(currentParent, expandedIndex);
            _indexToWatchTreeNodeMapping[selectedIndex] = currentParent;
        }
        

        /// <summary>
        /// Location positions are counted after the parent's starred nodes, so their count is added
        /// to the index. If the node at that position is invisible, the first child with the same
        /// star id is returned instead.
        /// </summary>
        private static ExpressionTreeNode FindMemberAtIndex(WatchTreeNode parent, int index)
        {
            var requestedNode = parent.Children[parent.GetStarredNodesCount() + index];

            if (requestedNode.NodeShouldBeInvisible)
            {
                return parent.Children.First(n => n.PathToObject.GetStarID() == requestedNode.PathToObject.GetStarID());
            }

            return requestedNode;
        }

        /// <summary>
        /// In conditional mode the filter simply shows nodes already flagged IsSearchMatch.
        /// Otherwise hits are revealed 15 at a time by a timer: the first tick fires at once
        /// because the interval starts at 0, and later ticks come every 900 ms. The root is marked
        /// and recorded so that it always stays visible.
        /// </summary>
        public void EnterFilterMode()
        {
            IsInFilterMode = true;
            if (_watchTree.IsInConditionalSearchMode)
            {
                _watchTree.RaiseFilterChanged(node => node == null || ((WatchTreeNode)((TreeNode)node).Tag).IsSearchMatch);
                return;
            }
            
            IEnumerable<IEnumerable<Document>> partitions = _searchResults.Batch(15);
            _filterEnumerator = partitions.GetEnumerator();
            _filterTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(0), DispatcherPriority.Normal, ShowFilteredItemsInBatch, Dispatcher.CurrentDispatcher);
            DeferTreeRefresh = true;
            WatchTreeNode root = _watchTree.Root;
            root.Expand();
            root.IsSearchMatch = true;
            _filteredNodes.Add(root);
            _filterTimer.Start();
            _filterTimer.Interval = TimeSpan.FromMilliseconds(900); ;
        }

        /// <summary>
        /// Each tick handles one batch and ends filtering when the search closes, filter mode is
        /// left, or no batches remain. Every node along a hit's path is expanded and marked once,
        /// and the filter is raised only when a new node was added. exceptionThrown is also set on
        /// an abort mid-batch so that UpdateTree is skipped.
        /// </summary>
        private void ShowFilteredItemsInBatch(object sender, EventArgs args)
        {
            bool exceptionThrown = false;
            if (IsSearchClosed || !IsInFilterMode || !_filterEnumerator.MoveNext())
            {
                DeferTreeRefresh = false;
                FinishFiltering();
                return;
            }
            try
            {
                foreach (var doc in _filterEnumerator.Current)
                {
                    if (IsSearchClosed || !IsInFilterMode)
                    {
                        exceptionThrown = true;
                        FinishFiltering();
                        break;
                    }

                    string location = doc.GetField("Location").GetStringValue();

                    if (location != RootLocation)
                    {
                        var locations = location.Split(',');
                        var parent = _watchTree.Root;
                        bool shouldBeFilteringChanged = false;
                        for (int i = 1; i < locations.Length; i++)
                        {
                            parent = FindMemberAtIndex(parent, int.Parse(locations[i]));
                            if (_filteredNodes.Add(parent))
                            {
                                parent.Expand();
                                parent.IsSearchMatch = true;
                                shouldBeFilteringChanged = true;
                            }
                        }
                        if (shouldBeFilteringChanged)
                            _watchTree.RaiseFilterChanged(node => node == null || ((WatchTreeNode)((TreeNode)node).Tag).IsSearchMatch);
                    }
                }
            }
            catch(Exception e)
            {
                exceptionThrown = true;
                DeferTreeRefresh = false;
                ErrorNotificationLogger.LogException(e);
            }
            finally
            {
                DeferTreeRefresh = false;
                if (!exceptionThrown)
                    UpdateTree(false);
            }
        }

        /// <summary>
        /// Stops the timer; if filter mode is still on, the selected node is selected again.
        /// </summary>
        private void FinishFiltering()
        {
            _filterTimer.Stop();
            _filterEnumerator = null;
            if (IsInFilterMode)
            {
                _watchTree.RaiseShouldBeSelected(_selectedNode, false);
            }
        }

        /// <summary>
        /// A new search or conditional mode clears the tree filter, and conditional mode returns
        /// right after. Otherwise batching stops and every filtered node except the root is
        /// unmarked and collapsed under deferred refresh. The current selection is restored unless
        /// this call is for a new search.
        /// </summary>
        public void LeaveFilterMode(bool isNewSearch = false)
        {
            if (!IsInFilterMode)
            {
                return;
            }
            if (isNewSearch || _watchTree.IsInConditionalSearchMode)
            {
                _watchTree.RaiseFilterChanged(null);
            }
            IsInFilterMode = false;
            if (_watchTree.IsInConditionalSearchMode) { 
                return;
            }
            FinishFiltering();
            DeferTreeRefresh = true;
            _filteredNodes.ForEach(n => {
                if (n.Equals(_watchTree.Root))
                {
                    return;
                }
                n.IsSearchMatch = false;
                n.Collapsed();
            });
            DeferTreeRefresh = false;
            _filteredNodes.Clear();
            if (!isNewSearch)
            {
                var selectedNode = _watchTree.SelectedTreeNodes.FirstOrDefault();
                if (selectedNode != null)
                {
                    _watchTree.RaiseShouldBeSelected(selectedNode, false);
                }
            }
        }

        /// <summary>
        /// Any exception from the condition turns into a failed result carrying an error message,
        /// so nothing propagates to the caller.
        /// </summary>
        public ConditionSearchResult DoConditionalSearch(string text)
        {
            try
            {
                var a = _watchTree.DoConditionalSearch(text);
                return a;
            }
            catch (System.Exception)
            {
                return new ConditionSearchResult(false, (global::DebuggerShared.Visualizer.ContextActions.RichText)"Error: We can not execute this condition.");
            }
        }

    }
}

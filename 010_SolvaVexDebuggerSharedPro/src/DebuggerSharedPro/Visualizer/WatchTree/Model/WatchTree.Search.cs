using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerShared.Pro.Search;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using RichText = global::DebuggerShared.Visualizer.ContextActions.RichText;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    /// <summary>
    /// The watch tree's search modes, as <c>SearchOrchestrator</c> drives them. Search mode: the search box is open.
    /// Serialization mode: the shown values are replaced by their object graph, serialized in the debugged program by the
    /// shim (<see cref="FastObjectFetcher"/>), so that a search reaches every member at once; each member is indexed as it
    /// is read. Conditional search: a C# condition over a collection's element (<c>[obj]</c>, as in custom expressions)
    /// is evaluated for each element the tree shows at its root; the elements it holds for are the search matches.
    /// </summary>
    public partial class WatchTree
    {
        private IList<IDataValue> _valuesBeforeSerialization;
        private bool _isInSerializationMode;
        private bool _isInConditionalSearchMode;
        private bool _isConditionalSearchColumnVisible;
        private int _totalSearchResults;
        private WatchTreeNode _selectedSearchMatch;

        /// <summary>The view applies the filter to the rows it shows (null: every row).</summary>
        public event Action<Predicate<object>> FilterChanged;

        public Predicate<object> CurrentFilter { get; private set; }

        public bool IsInSerializationMode
        {
            get => _isInSerializationMode;
            private set => Set(ref _isInSerializationMode, value);
        }

        public bool IsInConditionalSearchMode
        {
            get => _isInConditionalSearchMode;
            private set => Set(ref _isInConditionalSearchMode, value);
        }

        /// <summary>The column of red X / green V marks that shows for each element whether the condition holds.</summary>
        public bool IsConditionalSearchColumnVisible
        {
            get => _isConditionalSearchColumnVisible;
            private set => Set(ref _isConditionalSearchColumnVisible, value);
        }

        /// <summary>For each child of the root, whether the last conditional search's condition held for it.</summary>
        public IList<bool> ConditionalSearchResult { get; private set; } = new List<bool>();

        public int TotalSearchResults
        {
            get => _totalSearchResults;
            set => Set(ref _totalSearchResults, value);
        }

        public void EnterSearchMode()
        {
            IsInSearchMode = true;
        }

        /// <summary>
        /// Replaces the shown values by their object graph serialized to <paramref name="objectGraphDepth"/> levels, indexing
        /// each member into <paramref name="indexer"/> as it is read. Where the shim cannot serialize, the values stay and
        /// the indexing ends, so that the searcher does not wait for it.
        /// </summary>
        public void EnterSerializationMode(int objectGraphDepth, LuceneIndexer indexer, bool serializeOnlyFieldsAndProps)
        {
            IList<IDataValue> originals = _valuesBeforeSerialization ?? ItemsBeingCompared;
            if (!CreateFastObjectFetcher().FetchObjectGraphViaSerialization(originals, objectGraphDepth, out List<IDataValue> serialized,
                    indexer, serializeOnlyFieldsAndProps))
            {
                indexer.EndIndexing();
                return;
            }
            _valuesBeforeSerialization = originals;
            // The fetcher hands the values back in no fixed order: each keeps the name of the value it was serialized from.
            ItemsBeingCompared = serialized.Select(value =>
            {
                IDataValue original = originals.FirstOrDefault(o => o.InternalName == value.InternalName);
                return original == null ? value : value.ChangeDisplayName(original.DisplayName);
            }).ToList();
            IsInSerializationMode = true;
            ReloadTree();
        }

        public void LeaveSerializationMode()
        {
            if (_valuesBeforeSerialization != null)
            {
                ItemsBeingCompared = _valuesBeforeSerialization;
                _valuesBeforeSerialization = null;
            }
            IsInSerializationMode = false;
            ReloadTree();
        }

        /// <summary>Indexes the members of the shown values (fields and auto-properties only, where asked) for the search
        /// box's suggestions, giving the serialization <paramref name="timeout"/> milliseconds; the tree stays as it is.</summary>
        public void FillIndexes(LuceneIndexer indexer, int timeout, bool serializeOnlyFieldsAndProps)
        {
            FastObjectFetcher fetcher = CreateFastObjectFetcher();
            foreach (DebugValue value in ItemsBeingCompared.OfType<DebugValue>())
            {
                fetcher.IndexObjectFeildsAndAutoProps(value, indexer, timeout, serializeOnlyFieldsAndProps);
            }
        }

        /// <summary>Marks the node as the search match being shown (the previous one no longer is) and selects it.</summary>
        public void SelectNodeAsSearchMatch(WatchTreeNode node)
        {
            if (_selectedSearchMatch != null)
            {
                _selectedSearchMatch.IsSelectedSearchMatch = false;
            }
            _selectedSearchMatch = node;
            if (node == null)
            {
                return;
            }
            node.IsSelectedSearchMatch = true;
            RaiseShouldBeSelected(node, false);
        }

        public void RaiseFilterChanged(Predicate<object> filter)
        {
            CurrentFilter = filter;
            FilterChanged?.Invoke(filter);
        }

        /// <summary>
        /// Evaluates <paramref name="condition"/> for each collection element at the root (<c>[obj]</c> stands for the
        /// element) and enters the conditional search mode with the elements it holds for as the matches. An empty
        /// condition leaves the mode. A condition the debugger cannot evaluate to a bool, for an element, fails the search.
        /// </summary>
        public ConditionSearchResult DoConditionalSearch(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                LeaveConditionalSearchModeIfInIt();
                return new ConditionSearchResult(true, new RichText[0]);
            }

            var evaluator = new VsSDKExpressionEvaluator();
            var results = new List<bool>();
            foreach (ExpressionTreeNode node in Root.Children)
            {
                if (!node.RepresentsCollectionMember)
                {
                    results.Add(false);
                    continue;
                }
                string element = node.GetValuesShownInNode().First().InternalName;
                string expression = "(bool)(" + condition.Replace(CustomExpressionObjectPath.ObjPlaceholder, "(" + element + ")") + ")";
                DebugValue value = evaluator.EvaluateExpression(expression);
                if (value == null || !bool.TryParse(value.DebuggerValueString, out bool holds))
                {
                    return new ConditionSearchResult(false,
                        (RichText)$"Error: the condition cannot be evaluated for {node.NodeDisplayText}: {value?.DebuggerValueString ?? expression}");
                }
                results.Add(holds);
            }

            ConditionalSearchResult = results;
            IsInConditionalSearchMode = true;
            IsConditionalSearchColumnVisible = true;
            Root.IsSearchMatch = true;
            for (int i = 0; i < results.Count; i++)
            {
                Root.Children[i].IsSearchMatch = results[i];
            }
            TotalSearchResults = results.Count(holds => holds);
            return new ConditionSearchResult(true, new RichText[0], null);
        }

        public void LeaveConditionalSearchModeIfInIt()
        {
            if (!IsInConditionalSearchMode)
            {
                return;
            }
            RemoveBooleanRedXGreenVConditionalSearchColumn();
            foreach (ExpressionTreeNode node in Root.Children)
            {
                node.IsSearchMatch = false;
            }
            Root.IsSearchMatch = false;
            ConditionalSearchResult = new List<bool>();
            IsInConditionalSearchMode = false;
            RaiseFilterChanged(null);
        }

        public void RemoveBooleanRedXGreenVConditionalSearchColumn()
        {
            IsConditionalSearchColumnVisible = false;
        }

        /// <summary>New values were presented: they are shown as the debugger reads them, and nothing is searched.</summary>
        private void ResetSearchState()
        {
            _valuesBeforeSerialization = null;
            _selectedSearchMatch = null;
            IsInSerializationMode = false;
            IsInConditionalSearchMode = false;
            IsConditionalSearchColumnVisible = false;
            ConditionalSearchResult = new List<bool>();
            TotalSearchResults = 0;
        }

        private static FastObjectFetcher CreateFastObjectFetcher() =>
            new FastObjectFetcher(VisualizerShared.DebugController?.GetUpdatedParseData()?.SemanticPosition);
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.Watch;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    /// <summary>
    /// The view model of a watch tree: the values it shows (one column each; two or more values are compared), the root node
    /// over them, which nodes are expanded (kept by their path, so a reload expands them again), the selection, and the menus
    /// and commands its nodes offer. The view (the tree list) follows its events to expand, collapse and select nodes.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class WatchTree : ObservableObject
    {
        private readonly RevealManager _revealManager;
        private readonly List<NodeUniqueIdentifier> _expandedNodes = new List<NodeUniqueIdentifier>();
        private WatchTreeNode _root;

        [ImportingConstructor]
        internal WatchTree(WatchControlMenuFactory watchControlMenuFactory, ForeseeMenuFactory foreseeMenuFactory,
            BreakpointsMenuFactory breakpointsMenuFactory, TracepointsMenuFactory tracepointsMenuFactory,
            SetterBreakpointCompositeContextCommand setterBreakpointCompositeContextCommand,
            SetterTracepointCompositeContextCommand setterTracepointCompositeContextCommand, PinOrUnpinWatchCommand pinOrUnpinCommand,
            IDebuggerGlyphsService debuggerGlyphsService, PinnedVisualizationController pinnedVisualizationController,
            ComparisonOrchestrator comparisonOrchestrator, RevealManager revealManager)
        {
            WatchControlMenuFactory = watchControlMenuFactory;
            ForeseeMenuFactory = foreseeMenuFactory;
            BreakpointsMenuFactory = breakpointsMenuFactory;
            TracepointsMenuFactory = tracepointsMenuFactory;
            SetterBreakpointCompositeContextCommand = setterBreakpointCompositeContextCommand;
            SetterTracepointCompositeContextCommand = setterTracepointCompositeContextCommand;
            PinOrUnpinCommand = pinOrUnpinCommand;
            DebuggerGlyphsService = debuggerGlyphsService;
            PinnedVisualizationController = pinnedVisualizationController;
            ComparisonOrchestrator = comparisonOrchestrator;
            _revealManager = revealManager;
            SetVariablesBeingPresented();
        }

        public event Action<WatchTreeNode> ShouldBeExpanded;
        public event Action<WatchTreeNode> ShouldBeCollapsed;
        public event Action<WatchTreeNode, bool> ShouldBeSelected;
        public event Action<WatchTreeNode> HasChildrenChanged;
        public event EventHandler ClearSelection;
        public event EventHandler CollectionFilteringChanged;

        public WatchControlMenuFactory WatchControlMenuFactory { get; }
        public ForeseeMenuFactory ForeseeMenuFactory { get; }
        public BreakpointsMenuFactory BreakpointsMenuFactory { get; }
        public TracepointsMenuFactory TracepointsMenuFactory { get; }
        public SetterBreakpointCompositeContextCommand SetterBreakpointCompositeContextCommand { get; }
        public SetterTracepointCompositeContextCommand SetterTracepointCompositeContextCommand { get; }
        public PinOrUnpinWatchCommand PinOrUnpinCommand { get; }
        public IDebuggerGlyphsService DebuggerGlyphsService { get; }
        public PinnedVisualizationController PinnedVisualizationController { get; }
        public ComparisonOrchestrator ComparisonOrchestrator { get; }

        public SolvaVexContext Context { get; set; }

        public bool IsInPredictMode { get; set; }

        public bool IsInSearchMode { get; set; }

        /// <summary>Evaluating the root expressions again would run their side effects again: custom expressions wait to be asked.</summary>
        public bool RootExpressionHasSideEffects { get; set; }

        /// <summary>The member whose value the value cells show first (the one the user is looking for), or null.</summary>
        public string MemberToEmphasize { get; set; }

        /// <summary>The values shown, one column each.</summary>
        public IList<IDataValue> ItemsBeingCompared { get; private set; }

        public IList<string> ColumnNames { get; private set; }

        public IList<SpecializedDataValue> SpecializedDataValues { get; private set; }

        public bool IsCompareMode => ItemsBeingCompared.Count > 1;

        /// <summary>The root is a collection whose elements are the first level of the tree.</summary>
        public bool IsShowingCollectionAtRoot => ItemsBeingCompared.Count == 1 && Root.Children.Any(node => node.RepresentsCollectionMember);

        /// <summary>A node is being expanded: members that are read lazily are read now.</summary>
        public bool IsInExpandingOperation { get; private set; }

        public ObservableCollection<WatchTreeNode> SelectedTreeNodes { get; } = new ObservableCollection<WatchTreeNode>();

        public IEnumerable<NodeUniqueIdentifier> ExpandedNodes => _expandedNodes.ToList();

        public WatchTreeNode Root
        {
            get => _root;
            private set => Set(ref _root, value);
        }

        public void SetVariablesBeingPresented(params IDataValue[] values)
        {
            ItemsBeingCompared = values.ToList();
            ColumnNames = values.Select(value => value.DisplayName).ToList();
            SpecializedDataValues = values.Select(value => value.SpecializedDataValue).ToList();
            _expandedNodes.Clear();
            SelectedTreeNodes.Clear();
            ResetSearchState();
            Root = new RootTreeNode(this, null);
        }

        /// <summary>Builds the nodes again over the same values, expanding the nodes that were expanded.</summary>
        public void ReloadTree()
        {
            SelectedTreeNodes.Clear();
            Root = new RootTreeNode(this, null);
            ExpandAsBefore(Root);
        }

        /// <summary>
        /// Evaluates the shown values again (after the debugged process changed them) and reloads the tree. Where the root
        /// expressions have side effects they are evaluated again only when <paramref name="forceReevaluation"/>.
        /// </summary>
        public void ReevaluateVariablesAndReload(bool forceReevaluation = false)
        {
            if (!RootExpressionHasSideEffects || forceReevaluation)
            {
                ItemsBeingCompared = ItemsBeingCompared.Select(Reevaluate).ToList();
            }
            ReloadTree();
        }

        private static IDataValue Reevaluate(IDataValue value)
        {
            if (!(value is DebugValue debugValue) || debugValue.IsStale || string.IsNullOrEmpty(debugValue.InternalName))
            {
                return value;
            }
            var fresh = new VsSDKExpressionEvaluator().EvaluateExpression(debugValue.InternalName);
            return fresh == null ? value : fresh.ChangeDisplayName(value.DisplayName).ChangeSpecializedDataValue(value.SpecializedDataValue);
        }

        private void ExpandAsBefore(WatchTreeNode node)
        {
            if (!GetIsExpanded(node))
            {
                return;
            }
            node.Expand();
            foreach (ExpressionTreeNode child in node.Children.ToList())
            {
                ExpandAsBefore(child);
            }
        }

        public IEnumerable<IDataValue> LoadChildrenLazy(params IDataValue[] values)
        {
            foreach (IDataValue value in values)
            {
                value.DataMembers.LoadAllMembers();
                yield return value;
            }
        }

        public bool GetIsExpanded(WatchTreeNode node) => _expandedNodes.Any(id => id.Matches(node));

        public void SetIsExpanded(WatchTreeNode node, bool isExpanded)
        {
            if (isExpanded)
            {
                RaiseShouldBeExpanded(node);
            }
            else
            {
                RaiseShouldBeCollapsed(node);
            }
        }

        public void RaiseShouldBeExpanded(WatchTreeNode node)
        {
            var id = NodeUniqueIdentifier.Create(node);
            if (!_expandedNodes.Contains(id))
            {
                _expandedNodes.Add(id);
            }
            IsInExpandingOperation = true;
            try
            {
                ShouldBeExpanded?.Invoke(node);
            }
            finally
            {
                IsInExpandingOperation = false;
            }
        }

        public void RaiseShouldBeCollapsed(WatchTreeNode node)
        {
            _expandedNodes.Remove(NodeUniqueIdentifier.Create(node));
            ShouldBeCollapsed?.Invoke(node);
        }

        /// <summary>Selects the node alone; the view takes the keyboard focus to it when <paramref name="takeFocus"/>.</summary>
        public void RaiseShouldBeSelected(WatchTreeNode node, bool takeFocus)
        {
            SelectedTreeNodes.Clear();
            SelectedTreeNodes.Add(node);
            ShouldBeSelected?.Invoke(node, takeFocus);
        }

        public void RaiseClearSelection()
        {
            SelectedTreeNodes.Clear();
            ClearSelection?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseHasChildrenChanged(WatchTreeNode node) => HasChildrenChanged?.Invoke(node);

        public void RaiseCollectionFilteringChanged() => CollectionFilteringChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Stars or unstars a member for its type (every tree shows it in its values' cells), starting from this tree.</summary>
        public void ChangeStarStatus(ObjectPath expression, bool newStarStatus, WatchTree originatingTree)
        {
            UpdateToReflectStarsChanged(expression, newStarStatus);
            _revealManager.StarOrUnstarExpression(expression, newStarStatus, originatingTree);
        }

        public void UpdateToReflectStarsChanged(ObjectPath expression, bool newStarStatus)
        {
            StarredValuesObtainer.SetStarred(expression, newStarStatus);
            Root.ForEachLoadedNode(node => WatchTreeNode.OnNodeWasStarredOrUnstarred(expression, node, newStarStatus));
        }
    }
}

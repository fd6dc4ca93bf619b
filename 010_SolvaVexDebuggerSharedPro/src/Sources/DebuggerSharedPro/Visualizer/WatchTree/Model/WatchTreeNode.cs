/*
 * Represents one row of a watch tree whose columns hold one value per item being shown or
 * compared. The row builds its children from data members, starred paths and custom expressions,
 * and in compare mode it diffs its column texts. Most UI-bound getters call LoadValueForEachColumn
 * first. That method does work only while _values is empty: it fills the column values, rebuilds
 * any already-created children and, in compare mode, flags the chain of nodes that contains
 * differences. The Children getter first creates the children; ReloadChildren then re-creates
 * them, with a flag that guards against a reload starting inside another. Subclasses supply the
 * display text, the visibility rule and the value that each compared item yields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Aga.Controls.Tree;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.DebugCodeInfo;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Infra;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Settings;
using DebuggerShared.Texts;
using DebuggerShared.Visualizer.ContextMenuProvider;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
// using SolvaVex.DebuggerSharedPro.Breakpoints; (no source holds this namespace, and nothing here comes from it)
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Hovering_Data_Tip;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.ExtensionMethods.Strings;
using SolvaVex.Infrastructure.Roslyn;
// using Xceed.Wpf.DataGrid.Utils; (nothing used here comes from it)

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
    /// <summary>
    /// Subclasses provide text, identifier, opacity, visibility and CreateValueFor; value loading,
    /// children, menus, starring, filtering and diffing are shared here.
    /// </summary>
    [DebuggerDisplay("WatchNode Name={NodeDisplayText} Children={_children.Count}")]
    public abstract class WatchTreeNode : ObservableObject
    {
        protected readonly WatchTree _tree;
        protected readonly WatchTreeNode _parent;
        private readonly PinnedVisualizationController _pinnedVisualizationController;
        /// <summary>
        /// Stays null until the Children getter first runs, so ReloadChildren, ForEachLoadedNode
        /// and UpdateChildrenOnStarring leave unbuilt subtrees alone instead of forcing their
        /// creation.
        /// </summary>
        private ObservableCollection<ExpressionTreeNode> _children;

        /// <summary>
        /// Assigned in AddWatchValue from ShowingRegularDebugValue(), so it is true only for a
        /// single non-special column holding a non-stale DebugValue.
        /// </summary>
        internal bool _showingRegularDebugValue;
        private bool _isHighlighted;
        private bool _isCollectionFilterOn;
        private string _filterTooltipText;
        protected bool _selfOrChildrenContainDifferences;
        /// <summary>
        /// ReloadChildren returns at once while this reads false, and it runs its rebuild inside
        /// the scope returned by ToggleIfDefault.
        /// </summary>
        private readonly DisposableBooleanFlag _canReloadChildren = true;
        private ContentControl _glyphContentControl;
        /// <summary>
        /// Compare mode takes at most this many members from each value before grouping them by
        /// name.
        /// </summary>
        private const int MAX_CHILDREN_IN_COMPARISON_NODE = 100000;
        /// <summary>
        /// Regular mode yields at most this many index paths, so a value with 200000 members gets
        /// paths 0 to 99999.
        /// </summary>
        private const int MAX_CHILDREN_IN_REGULAR_NODE = 100000;
        /// <summary>
        /// Holds one entry per column, aligned by index with Tree.ColumnNames; it starts as the
        /// shared empty array, so NodeValuesLoaded stays false until AddWatchValue replaces it.
        /// </summary>
        protected ValuePresentationData[] _values = EmptyValuesCollection;
        public bool _isSelectedSearchMatch;
        /// <summary>
        /// Set once CreateChildNodes has run and passed to StarredValuesObtainer when a column's
        /// presented values are computed.
        /// </summary>
        private bool _isExpandedOnce;
        private double _opacity;
        private bool _isSearchMatch;
        /// <summary>
        /// Shared by every node that has not loaded yet; it has zero length, so no node writes into
        /// it.
        /// </summary>
        protected static ValuePresentationData[] EmptyValuesCollection = new ValuePresentationData[0];

        protected WatchTreeNode(WatchTree tree, WatchTreeNode parent)
        {
            // MatchesCollectionFilter starts true so a node is shown until a collection filter
            // marks it otherwise.
            _tree = tree;
            _parent = parent;
            MatchesCollectionFilter = true;
            _pinnedVisualizationController = tree.PinnedVisualizationController;
        }

        public abstract string NodeDisplayText { get; }

        // Currently it's back in regular WatchTreeNode because of several assumptions in the code (e.g. that Node has no children which might not be true for classes, but editing is not yet enabled for classes)
        // The moment we want to allow editing of custom expression node values, we will need to move this to ExpressionTreeNode and make sure all assumptions regarding editability of WatchTreeNode values hold, or that we provide 
        // an implementation for this in all derivers from WatchTreeNode
        [UsedImplicitly]
        public abstract string NodeEditText { get; set; }

        public abstract string GetUniqueIdentfier();

        public abstract bool IsCustomExpressionNode { get; }

        [UsedImplicitly]
        public System.Windows.Controls.ContentControl Glyph
        {
            // Values are loaded first so the glyph service sees this node's data; one
            // ContentControl is created and cached, and its image is set later through the current
            // dispatcher's queue, so the first read returns an empty control that fills in
            // afterwards.
            get
            {
                LoadValueForEachColumn();

                if (_glyphContentControl != null)
                {
                    return _glyphContentControl;
                }
                _glyphContentControl = new ContentControl();
                Action setGlyph = () =>
                {
                    Image image = _tree.DebuggerGlyphsService.GetImage(this); // was GetCustomExpressionImage()/GetGlyph(first value): DebuggerGlyphsService.GetImage(node) picks between them
                    _glyphContentControl.Content = image;
                };

                // Pretty hacky. Should work on an invalidation pattern for the Glyph.
                // It looks like nodes that are created but not visible, or are not currently shown in the results grid area don't get the Glyph content control added to the parent tree in
                // the call stack, but only once the grid is scrolled.
                // Not sure why, and the whole thing is hacky as it is, but for our node types it should do the trick, though it's not as elegant and performance conscious as it could have been...
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, setGlyph);
                return _glyphContentControl;
            }
        }

        /// <summary>
        /// The first read builds the children through CreateChildNodes, which loads column values
        /// and may lazily load members; later reads return the same collection, which
        /// ReloadChildren refills in place.
        /// </summary>
        public ObservableCollection<ExpressionTreeNode> Children => _children ?? (_children = new ObservableCollection<ExpressionTreeNode>(CreateChildNodes()));

        /// <summary>
        /// The wand is hidden in compare mode, for special nodes and in the hovering context.
        /// </summary>
        public virtual bool ShowMagicWandVisible => !IsInCompareMode && !IsSpecialNode && Tree.Context != SolvaVexContext.Hovering;

        public bool IsInCompareMode => _tree.IsCompareMode;

        public bool IsInPredictMode => _tree.IsInPredictMode;

        public ValuePresentationData[] Values
        {
            get
            {
                LoadValueForEachColumn();
                return _values;
            }
        }

        public abstract double Opacity { get; }

        [UsedImplicitly]
        public ObservableCollection<Control> ContextMenuItems
        {
            get
            {
                // A new collection is built on every read, and AddWatchValue and ReloadChildren
                // raise change notifications for this property to force that rebuild; any
                // exception is logged and yields an empty menu so the binding still gets a value.
                try
                {
                    return new ObservableCollection<Control>(GetMenuItems());
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(e);
                    return new ObservableCollection<Control>();
                }
            }
        }

        [UsedImplicitly]
        public ICommand SetterBreakpointsCommand => _tree.SetterBreakpointCompositeContextCommand;

        [UsedImplicitly]
        public ObservableCollection<Control> BreakpointsMenuItems
        {
            get
            {
                try
                {
                    // The node's context is reduced to a single expression, and the breakpoint
                    // menu factory turns it into view models that are converted to controls;
                    // failures are logged and give an empty menu.
                    ExpressionTextAndValue exp = GetContextData().GetSingleExpressionTextAndValue();
                    return new ObservableCollection<Control>(_tree.BreakpointsMenuFactory.GetMenuItems(exp).Select(vm => vm.CreateControl(14, 14)));
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(e);
                    return new ObservableCollection<Control>();
                }
            }
        }

        [UsedImplicitly]
        public ICommand SetterTracepointsCommand => _tree.SetterTracepointCompositeContextCommand;

        [UsedImplicitly]
        public ObservableCollection<Control> TracepointsMenuItems
        {
            get
            {
                try
                {
                    // Same pattern as the breakpoint menu, using the tracepoint factory.
                    ExpressionTextAndValue exp = GetContextData().GetSingleExpressionTextAndValue();
                    return new ObservableCollection<Control>(_tree.TracepointsMenuFactory.GetMenuItems(exp).Select(vm => vm.CreateControl(14, 14)));
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(e);
                    return new ObservableCollection<Control>();
                }
            }
        }

        /// <summary>
        /// IsPinnable is checked first, so the first column value is only consulted when the pin
        /// command accepts this node; that value is cast to DebugValue, and the cast yields null
        /// for any other kind of value.
        /// </summary>
        public bool IsPinned => IsPinnable && _pinnedVisualizationController.IsDataValuePinned(GetValuesShownInNode().First() as DebugValue);

        /// <summary>
        /// Raises the notification so bindings re-read IsPinned against the pin controller.
        /// </summary>
        public void RefreshIsPinned()
        {
            // Required after a re-load because of specific locals that are re-created but their name stays the same.
            RaisePropertyChanged(nameof(IsPinned));
        }
        
        /// <summary>
        /// Delegates to the pin command's CanExecute with a freshly built context for this node.
        /// </summary>
        public bool IsPinnable => Tree.PinOrUnpinCommand.CanExecute(new WatchContextData(Tree.Context, this));

        #region View states

        [UsedImplicitly]
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => Set(ref _isHighlighted, value);
        }

        public bool IsSelectedSearchMatch
        {
            get => _isSelectedSearchMatch;
            set => Set(ref _isSelectedSearchMatch, value);
        }
        #endregion View states

        /// <summary>
        /// Computed by walking up the parents on every read: a root is 0 and a grandchild of the
        /// root is 2.
        /// </summary>
        public int Depth => Parent != null ? Parent.Depth + 1 : 0;

        public WatchTreeNode Parent => _parent;

        [UsedImplicitly]
        public ObservableCollection<Control> FilterIconContextMenuItems => new ObservableCollection<Control>(_tree.WatchControlMenuFactory.GetFilterMenu(GetContextData()).Select(vm => vm.CreateControl(14, 14)));

        public ValuePresentationData this[string columnName]
        {
            get
            {
                LoadValueForEachColumn();
                return GetValueForColumn(columnName);
            }
        }

        /// <summary>
        /// True when any column value represents a type rather than an instance.
        /// </summary>
        protected internal bool NodeRepresentsType => GetValuesShownInNode().Any(val => val.RepresentsType);

        public bool SelfOrChildrenContainDifferences
        {
            get => _selfOrChildrenContainDifferences;

            // Raises the NodeDisplayTextColor notification because that getter reads this flag in
            // compare mode; UpdateParentsDiffStatus only ever sets it to true.
            private set
            {
                _selfOrChildrenContainDifferences = value;
                RaisePropertyChanged(nameof(NodeDisplayTextColor));
            }
        }

        /// <summary>
        /// For example, column texts "1", "1", "2" give two distinct strings, so the result is
        /// true; a single column always gives false.
        /// </summary>
        public bool HasDifferentTextInColumns => GetTextInEachColumn().Distinct().Count() > 1;

        public WatchTree Tree => _tree;

        public abstract bool NodeShouldBeInvisible { get; }

        /// <summary>
        /// A node with an empty _values array counts as not loaded, so LoadValueForEachColumn runs
        /// AddWatchValue again on every call.
        /// </summary>
        private bool NodeValuesLoaded => _values != null && _values.Length != 0;

        private IEnumerable<Control> GetMenuItems()
        {
            // While expressions cannot be evaluated, the menu is one disabled item explaining why.
            if (!VisualizerShared.DebugController.CanEvaluateExpressionsNow())
            {
                return new Control[] { new MenuItem() { Header = "Cannot perform actions unless debugging", IsEnabled = false } };
            }

            WatchContextData contextData = GetContextData();

            return GetMenuItemVMs(contextData).Select(vm => vm.CreateControl(14, 14));
        }

        private IEnumerable<MenuItemViewModel> GetMenuItemVMs(WatchContextData contextData)
        {
            // The Foresee tip context uses its own factory; otherwise the watch factory is used
            // unless predict mode is on, in which case the empty list is returned.
            IEnumerable<MenuItemViewModel> menuItemVMs = new List<MenuItemViewModel>();
            if (contextData.SolvaVexContext == SolvaVexContext.ForeseeTip)
            {
                menuItemVMs = _tree.ForeseeMenuFactory.GetMenuItems(contextData);
            }
            else if (!IsInPredictMode)
            {
                menuItemVMs = _tree.WatchControlMenuFactory.GetMenuItems(contextData);
            }
            return menuItemVMs;
        }

        [NotNull]
        public WatchContextData GetContextData()
        {
            return new WatchContextData(Tree.Context, this);
        }

        [NotNull]
        protected abstract SolvaVex.Infrastructure.DataValues.IDataValue CreateValueFor(SolvaVex.Infrastructure.DataValues.IDataValue objectBeingCompared);

        protected virtual TreeNodeTextState GetRegularNodeTextColor()
        {
            return TreeNodeTextState.Regular;
        }

        /// <summary>
        /// Rebuilds existing children in place and keeps their expansion: the expanded state is
        /// read before clearing and restored with Expand after refilling. The ContextMenuItems
        /// notification is raised even when the children were never built.
        /// </summary>
        public void ReloadChildren()
        {
            if (!_canReloadChildren)
            {
                return;
            }
            using (_canReloadChildren.ToggleIfDefault())
            {
                // Creating children is expensive, so we don't want to do that until we really have to (when the children are requested or about to be requested)
                if (_children != null)
                {
                    bool shouldExpandAfterReload = Tree.GetIsExpanded(this);
                    _children.Clear();
                    _children.AddRange(CreateChildNodes());

                    if (shouldExpandAfterReload)
                    {
                        Expand();
                    }
                }
                RaisePropertyChanged(nameof(ContextMenuItems));
            }
        }

        public void UpdateColumnsText()
        {
            // Expects _values to hold one entry per column, and invalidates each column's cached
            // presented values.
            for (int i = 0; i < _tree.ColumnNames.Count; i++)
            {
                _values[i].InvalidateValuesToShow();
            }
        }

        private ValuePresentationData GetValueForColumn(string columnName)
        {
            // Maps the name to its position in Tree.ColumnNames; _values uses the same position.
            int columnIdx = _tree.ColumnNames.IndexOf(columnName);
            return _values[columnIdx];
        }

        public NameValuePair[] GetValuesToShowInColumn(string columnName)
        {
            // Presented values depend on the column's object, whether predict mode is off, the
            // root expression's side effects, the emphasized member and whether children were
            // built.
            var result = StarredValuesObtainer.GetValuesToPresent(GetValueForColumn(columnName).ObjectValue, !IsInPredictMode, columnName, _tree.RootExpressionHasSideEffects, _tree.MemberToEmphasize, _isExpandedOnce);
            return result;
        }

        /// <summary>
        /// Returns a lazy sequence in which starred-path nodes come first, then custom expressions
        /// for the common type, then member accessors. The filter that drops custom-expression
        /// nodes in predict mode runs when the caller enumerates the sequence.
        /// </summary>
        private IEnumerable<ExpressionTreeNode> CreateChildNodes(bool loadLazyValues = false)
        {
            _isExpandedOnce = true;

            // Just so the type of the special node will have updated text for this node and all its sub-nodes which will use it for determining
            // common ancestry for compare 
            if (GetSpecialType() == SpecialNodeType.TypeOfFormat)
            {
                UpdateColumnsText();
            }

            LoadChildrenLazilyIfNeccesary();
            LoadValueForEachColumn();
            // The values are read after the lazy load above, so any column value that was replaced
            // is the one used.
            IList<IDataValue> listOfDataValues = GetValuesShownInNode().ToList();
            ITypeSymbol type = GetValuesCommonBaseClass();

            List<ObjectPath> byIndexAccessors;
            if (!Tree.IsCompareMode)
            {
                // Regular mode builds one index path per data member of the first column only.
                byIndexAccessors = GenerateByIndexAccessors(listOfDataValues.First(), type.GetFullyQualifiedMetadataName()).ToList();
            }
            else
            {
                // Compare mode ignores null and blank values. It groups members by display name
                // and keeps a name present in every remaining value, or any collection index. The
                // stable orderby puts named members before indexes. For example, A has X, Y, [0]
                // and B has X, [0], [1]; if the parser treats [0] and [1] as indexes, the result
                // is X, [0], [1], and Y is dropped.
                List<IDataValue> noneBlankValues = listOfDataValues.Where(v => !v.IsNull && !(v is BlankDataValue)).ToList();
                byIndexAccessors =
                    (from value in noneBlankValues
                     from member in value.DataMembers.Take(MAX_CHILDREN_IN_COMPARISON_NODE)
                     group member by member.DisplayName into g
                     let isCollectionIndex = DebuggerNameAndValueStringParser.IsCollectionIndex(g.Key)
                     where g.Count() == noneBlankValues.Count || isCollectionIndex
                     orderby isCollectionIndex
                     select (ObjectPath)new MemberReferenceObjectPath(type.GetFullyQualifiedMetadataName(), g.Key)).ToList();
            }

            IEnumerable<ObjectPath> starredExpressions = GetStarredExpressions();

            // Custom expressions come from the common base class, so in compare mode they reflect
            // what all columns share.
            IEnumerable<ObjectPath> allChildExpressions = CustomExpressionFinder.GetCustomExpressions(type).Concat(byIndexAccessors);

            return starredExpressions.Select(exp => new ExpressionTreeNode(_tree, this, exp, true)).Concat(allChildExpressions.Select(exp => new ExpressionTreeNode(_tree, this, exp, false))).Where(IsEligibleToDisplay);
        }

        /// <summary>
        /// Rejects custom-expression nodes in predict mode and accepts all other nodes.
        /// </summary>
        private bool IsEligibleToDisplay(ExpressionTreeNode expNode)
        {
            if (IsInPredictMode && expNode.IsCustomExpressionNode)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only during an expanding operation, any column whose value has no members yet but has
        /// lazy members is replaced by a new ValuePresentationData wrapping the single loaded
        /// value.
        /// </summary>
        private void LoadChildrenLazilyIfNeccesary()
        {
            for (int i = 0; i < _values.Length; i++)
            {
                IDataValue value = _values[i].ObjectValue;
                if (value.DataMembers.Count == 0 && value.HasLazyLoadMembers && _tree.IsInExpandingOperation)
                {
                    value = Tree.LoadChildrenLazy(value).Single();
                    _values[i] = new ValuePresentationData(this, value, _tree.ColumnNames[i], _tree.SpecializedDataValues[i]);
                }
            }
        }

        private IEnumerable<ObjectPath> GetStarredExpressions()
        {
            // Collects starred paths across all columns, drops null paths and merges duplicates
            // through ObjectPath equality.
            return _values.SelectMany(v => v.ValuesToPresent)
                .Where(nvp => nvp.IsStarred)
                .Select(nvp => nvp.Path)
                .WhereNotNull()
                .Distinct();
        }

        /// <summary>
        /// An iterator, so the lazy load and the writes to _values happen only when the caller
        /// enumerates it. Here only column 0 is reloaded, and it gets a default
        /// SpecializedDataValue rather than the tree's.
        /// </summary>
        private IEnumerable<ObjectPath> GenerateByIndexAccessors(IDataValue parent, string parentType)
        {
            if (parent.DataMembers.Count == 0 && parent.HasLazyLoadMembers && _tree.IsInExpandingOperation)
            {
                parent = Tree.LoadChildrenLazy(parent).Single();
                _values[0] = new ValuePresentationData(this, parent, _tree.ColumnNames[0], default(SpecializedDataValue));
            }

            int maxIndex = Math.Min(parent.DataMembers.Count, MAX_CHILDREN_IN_REGULAR_NODE);
            for (int i = 0; i < maxIndex; i++)
            {
                yield return new IndexedAccessObjectPath(parent, parentType, i);
            }
        }

        public SolvaVex.Infrastructure.DataValues.IDataValue GetValueFor(SolvaVex.Infrastructure.DataValues.IDataValue objectBeingCompared)
        {
            // Uses the compared object's DisplayName as the column name, so column names must
            // match those display names.
            return GetValueForColumn(objectBeingCompared.DisplayName).ObjectValue;
        }

        public IEnumerable<DiffModelMappedToColumnName> Differences { get; set; }

        private void AddWatchValue()
        {
            // Each item being compared yields one value through the subclass's CreateValueFor. The
            // loop indexes ColumnNames and SpecializedDataValues at the same positions, so all
            // three lists are expected to have the same count.
            var itemsBeingCompared = _tree.ItemsBeingCompared;
            IList<IDataValue> listOfObjectValuesShownInColumns = itemsBeingCompared.Select(CreateValueFor).ToList();

            if (IsInCompareMode)
            {
                ITypeSymbol commonBaseClass = CommonAncestry.GetCommonBaseClass(listOfObjectValuesShownInColumns.Select(v => v.GetDeterminingType()));
                // Some classes might have different specific fields (e.g. ConfigureAwaiter), so we will cast all of them to the common type (e.g. ConfiguredTaskAwaitable) before getting the fields 
                listOfObjectValuesShownInColumns = listOfObjectValuesShownInColumns.Select(  obj => obj.CastTo(commonBaseClass.GetFullyQualifiedMetadataName()) ?? obj).ToList();
            }

            _values = new ValuePresentationData[itemsBeingCompared.Count];
            for (int i = 0; i < itemsBeingCompared.Count; i++)
            {
                _values[i] = new ValuePresentationData(this, listOfObjectValuesShownInColumns[i], _tree.ColumnNames[i], _tree.SpecializedDataValues[i]);
            }

            _showingRegularDebugValue = ShowingRegularDebugValue();
            RaisePropertyChanged(nameof(ContextMenuItems));
            // Differences are left null outside compare mode.
            Differences = IsInCompareMode ? GetDifferencesUsingDiffPlex() : null;
        }

        private IEnumerable<DiffModelMappedToColumnName> GetDifferencesUsingDiffPlex()
        {
            // Each column is diffed against column 0. Column 0 itself is paired with column 1
            // through Math.Max(1, i) and flagged as the first. With three columns the pairs are
            // (0,1), (0,1) and (0,2).
            var columnNames = GetColumnNames().ToArray();
            // The indexer calls LoadValueForEachColumn, but _values is already filled by then, so
            // it returns at once.
            string[] textValuesInColumns = columnNames.Select(columnName => this[columnName].ObjectText).ToArray();

            return columnNames.Select((name, i) =>
            {
                var diffModel = BuildDiffModel(textValuesInColumns, 0, Math.Max(1, i));
                return new DiffModelMappedToColumnName(name, diffModel, i == 0);
            }).ToArray();
        }

        private static SideBySideDiffModel BuildDiffModel(string[] textValuesInColumns, int a, int b)
        {
            // Both texts go through TrimIfNeeded with a limit of 300 before a character-based
            // side-by-side diff is built with DiffPlex.
            const int maxCharsToDiff = 300;
            ISideBySideDiffBuilder differ = new CharacterBasedSideBySideBuilder(new Differ());
            SideBySideDiffModel diffModel = differ.BuildDiffModel(textValuesInColumns[a].TrimIfNeeded(maxCharsToDiff), textValuesInColumns[b].TrimIfNeeded(maxCharsToDiff));
            return diffModel;
        }

        public bool ContainsText(string searchText)
        {
            // The display text is checked first, then each column's text; the method stops at the
            // first hit.
            if (NodeDisplayText.Contains(searchText, false))
            {
                return true;
            }
            foreach (string valueText in GetTextInEachColumn())
            {
                if (valueText.Contains(searchText, false))
                {
                    return true;
                }
            }
            return false;
        }

        private void UpdateParentsDiffStatus()
        {
            // Runs only when the columns disagree. The chain produced by Generate over the _parent
            // links is flagged, and the flag is never cleared here.
            if (HasDifferentTextInColumns)
            {
                foreach (WatchTreeNode ancestor in this.Generate(node => node._parent))
                {
                    ancestor.SelfOrChildrenContainDifferences = true;
                }
            }
        }

        private IEnumerable<string> GetTextInEachColumn()
        {
            LoadValueForEachColumn();
            // The column texts are read through the indexer, which leaves _values unchanged
            // because the line above has already loaded it.
            return GetColumnNames().Select(columnName => this[columnName].ObjectText);
        }

        private IEnumerable<string> GetColumnNames()
        {
            return _tree.ColumnNames;
        }

        public void LoadValueForEachColumn()
        {
            try
            {
                // The order matters: values first, then a rebuild of existing children against the
                // new values, then the difference flags up the chain. An exception is logged and
                // swallowed, and if it happens before _values is assigned, the next call tries
                // again.
                if (NodeValuesLoaded) // don't load the node unless it is time to
                {
                    return;
                }
                AddWatchValue();
                ReloadChildren();
                if (IsInCompareMode)
                {
                    UpdateParentsDiffStatus();
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogException(e);
            }
        }

        public bool IsSearchMatch
        {
            get => _isSearchMatch;
            // Raises the notification on every assignment, even when the value is unchanged.
            set
            {
                _isSearchMatch = value;
                RaisePropertyChanged(nameof(IsSearchMatch));
            }
        }

        /// <summary>
        /// Expand, Collapsed and Select only raise tree events; the tree's listeners act on them.
        /// </summary>
        public void Expand()
        {
            _tree.RaiseShouldBeExpanded(this);
        }

        public void Collapsed()
        {
            _tree.RaiseShouldBeCollapsed(this);
        }

        public void Select()
        {
            _tree.RaiseShouldBeSelected(this, true);
        }

        /// <summary>
        /// Starred children are kept at the front of the list by CreateChildNodes and
        /// UpdateChildrenOnStarring, so counting the leading starred run gives the total; reading
        /// Children builds them if needed.
        /// </summary>
        public int GetStarredNodesCount()
        {
            return Children.TakeWhile(n => n.IsStarred).Count();
        }

        public bool HasStarredNode(string starID)
        {
            // Searches only the leading starred run for a matching star ID.
            var node = Children.TakeWhile(p => p.IsStarred)
             .FirstOrDefault(n => n.PathToObject.GetStarID() == starID);
            return node != null;
        }

        /// <summary>
        /// Visits nodes in pre-order and descends only into children that already exist, so it
        /// never forces creation of a subtree.
        /// </summary>
        public void ForEachLoadedNode(Action<WatchTreeNode> action)
        {
            action(this);
            if (_children != null)
            {
                foreach (ExpressionTreeNode childNode in _children)
                {
                    childNode.ForEachLoadedNode(action);
                }
            }
        }

        /// <summary>
        /// Loaded nodes only. Each refresh-button placeholder is replaced by its evaluated value,
        /// with children rebuilt after each replacement; then every column's refresh button is
        /// updated with the same forceLoad flag.
        /// </summary>
        public void UpdateAllLoadCustomExpressionButtons(bool forceLoad)
        {
            if (NodeValuesLoaded)
            {
                foreach (ValuePresentationData value in _values)
                {
                    if (value.ObjectValue is RefreshButtonDataValue refresh)
                    {
                        value.ObjectValue = refresh.GetValue(forceLoad);
                        UpdateNodeAndChildrenOnDataChanged();
                    }
                }

                foreach (ValuePresentationData value in _values)
                {
                    value.UpdateRefreshButton(forceLoad);
                }
            }
        }

        private void UpdateNodeAndChildrenOnDataChanged()
        {
            // Tells the tree that HasChildren may have changed, rebuilds the children and
            // refreshes the type text, which comes from the first column value.
            Tree.RaiseHasChildrenChanged(this);
            ReloadChildren();
            RaisePropertyChanged(nameof(TypeColumnText));
        }

        /// <summary>
        /// For a loaded node, a path that applies to the common base class adds or removes a
        /// starred child and refreshes the column texts. A path that applies only to the type of a
        /// starred value shown in a column refreshes the texts alone. Every node, loaded or not,
        /// gets a visibility notification.
        /// </summary>
        public static void OnNodeWasStarredOrUnstarred(ObjectPath starredOrUnstarredExpression, WatchTreeNode treeNode, bool newStarStatus)
        {
            if (treeNode.NodeValuesLoaded)
            {
                if (starredOrUnstarredExpression.AppliesTo(treeNode.GetValuesCommonBaseClass()))
                {
                    treeNode.UpdateChildrenOnStarring(starredOrUnstarredExpression, newStarStatus);
                    treeNode.UpdateColumnsText();
                }
                else if (treeNode.GetTypesOfStarredValues().Any(starredOrUnstarredExpression.AppliesTo))
                {
                    treeNode.UpdateColumnsText();
                }
            }
            treeNode.RaisePropertyChanged(nameof(NodeShouldBeInvisible));
        }

        private IEnumerable<ITypeSymbol> GetTypesOfStarredValues()
        {
            return _values.SelectMany(v => v.GetTypesOfStarredValues()).ToList();
        }

        /// <summary>
        /// Only acts when children are built. A new starred node goes at the end of the starred
        /// run: for S1, S2, A, B it lands at index 2, and when every child is starred it goes at
        /// the end. Removal takes the first starred child with an equal path and does nothing when
        /// none matches.
        /// </summary>
        private void UpdateChildrenOnStarring(ObjectPath starredOrUnstarredExpression, bool newStarStatus)
        {
            if (_children != null)
            {
                if (newStarStatus)
                {
                    var starNode = new ExpressionTreeNode(_tree, this, starredOrUnstarredExpression, true);
                    int nonStarredNodeIndex = Children.FirstIndexWhere((n, i) => n.IsStarred == false);
                    Children.Insert(nonStarredNodeIndex == -1 ? Children.Count : nonStarredNodeIndex, starNode);
                }
                else
                {
                    int starRemovedIdx = Children.FirstIndexWhere((n, idx) => n.IsStarred && n.PathToObject.Equals(starredOrUnstarredExpression));
                    if (starRemovedIdx != -1)
                    {
                        Children.RemoveAt(starRemovedIdx);
                    }
                }
            }
        }

        public bool MatchesCollectionFilter { get; set; }

        public bool IsSpecialNode => GetSpecialType() != SpecialNodeType.NotSpecial;

        private SpecialNodeType GetSpecialType()
        {
            // The special kind is decided from the display text alone.
            return DebugNodeClassifier.GetSpecialMemberType(NodeDisplayText);
        }

        public bool HasChildren
        {
            get
            {
                LoadValueForEachColumn();

                // When the compared values share nothing more specific than System.Object, the
                // node reports no children.
                if (IsInCompareMode && GetValuesCommonBaseClass().SpecialType == SpecialType.System_Object)
                {
                    return false;
                }

                // Otherwise the node has children when any column value has data members or custom
                // expressions exist for the common type.
                bool nonStaleNodeHasMembers = GetValuesShownInNode().Any(val => val.HasDataMembers);
                bool hasCustomExpressions = CustomExpressionFinder.GetCustomExpressions(GetValuesCommonBaseClass()).Any();

                return nonStaleNodeHasMembers || hasCustomExpressions;
            }
        }

        [UsedImplicitly]
        public string TypeColumnText
        {
            get
            {
                LoadValueForEachColumn();
                // Uses the first column: a DebugValue gives the debugger's type string, any other
                // value its declared type reference, and no values give an empty string.
                if (GetValuesShownInNode().Count() < 1)
                {
                    return string.Empty;
                }
                IDataValue val = GetValuesShownInNode().First();

                if (val is DebugValue value)
                {
                    return value.DebuggerTypeString;
                }
                return val.DeclaredTypeReference;
            }
        }

        public TreeNodeTextState NodeDisplayTextColor
        {
            get
            {
                LoadValueForEachColumn();
                // In compare mode, a node flagged with differences shows HasDifference, and one
                // with unloaded children shows UnknownDifference because its descendants may still
                // differ; otherwise the subclass decides.
                if (IsInCompareMode)
                {
                    if (_selfOrChildrenContainDifferences)
                    {
                        return TreeNodeTextState.HasDifference;
                    }
                    if (HasChildren)
                    {
                        return TreeNodeTextState.UnknownDifference;
                    }
                }
                return GetRegularNodeTextColor();
            }
        }

        public bool ShowingRegularDebugValue()
        {
            // Special nodes and any column count other than one return false before Single() is
            // reached.
            if (IsSpecialNode || _values.Length != 1)
            {
                return false;
            }
            var val = GetValuesShownInNode().Single() as DebugValue;
            return val != null && !val.IsStale;
        }

        [NotNull]
        public IEnumerable<IDataValue> GetValuesShownInNode()
        {
            // Lazy projection of the current _values; it does not load values itself.
            return _values.Select(val => val.ObjectValue);
        }

        internal CustomExpressionObjectPath FilterExpression { get; set; }

        public string FilterTooltipText
        {
            get => _filterTooltipText;
            set
            {
                _filterTooltipText = value;
                RaisePropertyChanged(GetString.Of(() => FilterTooltipText));
            }
        }

        public bool IsCollectionFilterOn
        {
            get => _isCollectionFilterOn;
            set
            {
                _isCollectionFilterOn = value;
                RaisePropertyChanged(GetString.Of(() => IsCollectionFilterOn));
            }
        }

        [NotNull]
        public ITypeSymbol GetValuesCommonBaseClass()
        {
            // Falls back to the object symbol when there are no values, or when the first value's
            // determining type is null; compare mode uses the common base of all columns instead.
            if (_values.IsEmpty())
            {
                return RoslynConsts.ObjectSymbol;
            }

            if (IsInCompareMode)
            {
                return CommonAncestry.GetCommonBaseClass(GetValuesShownInNode().Select(v => v.GetDeterminingType()));
            }
            var determiningTypeOfValue = GetValuesShownInNode().First().GetDeterminingType();
            return determiningTypeOfValue ?? RoslynConsts.ObjectSymbol;
        }

        public string GetValueString()
        {
            // The Values getter loads first; each column's pretty-printed value is joined with
            // tabs, one entry per column.
            return string.Join("\t", Values.Select(v => v.ObjectValue.PrettyPrint(true)));
        }

        public void ClearFilter()
        {
            // Only acts while a filter is on. Every child is reset to match, building the children
            // if they are absent, and the tree is notified once at the end.
            if (IsCollectionFilterOn)
            {
                IsCollectionFilterOn = false;
                FilterExpression = null;
                foreach (var node in Children)
                {
                    node.MatchesCollectionFilter = true;
                }
                Tree.RaiseCollectionFilteringChanged();
            }
        }

        public static Predicate<object> GetWatchTreeStandardFilterMethod()
        {
            // A null item passes. A tree node passes when it or any parent is a search match, so
            // the descendants of a match stay visible; parents with no Tag or with a RootTreeNode
            // Tag are not considered.
            return (object node) =>
            {
                if (node == null)
                {
                    return true;
                }

                TreeNode t = (TreeNode)node;
                IEnumerable<TreeNode> nodeAndParents = new List<TreeNode> { t }.Concat(t.GetParents().Where(n => n.Tag != null && !((WatchTreeNode)n.Tag is RootTreeNode)));
                return nodeAndParents.Any(n => ((WatchTreeNode)n.Tag).IsSearchMatch);
            };
        }
    }
}

/*
 * Draws connector lines on a canvas between rows of two watch trees. Each entry in
 * TreeListConnectors becomes one line, joining a left-tree row to a right-tree row. Every trigger
 * raises _stateUpdating: template application, resize, visibility, property or collection changes,
 * and scrolling of either tree. The constructor throttles that event into one UpdateState call on
 * the dispatcher. UpdateState clears the lines; UpdateViewInternal then reads the realized rows of
 * both trees, turns connections into points clipped to the canvas height, and gathers them in a
 * ConnectedItemAggregator whose collection becomes the ItemsSource. Ends scrolled out of view are
 * drawn as stubs above or below the visible rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aga.Controls.Tree;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow;

namespace SolvaVex.DebuggerSharedPro.UI
{
    /// <summary>
    /// The template must provide an ItemsControl with this name whose visual tree contains a Canvas
    /// named ConnectorsPanelPart. Without the ItemsControl nothing is drawn at all; without the
    /// Canvas the lines are cleared but never redrawn.
    /// </summary>
    [TemplatePart(Name = "ItemsControlPart", Type = typeof(ItemsControl))]
    [TemplatePart(Name = "ConnectorsPanelPart", Type = typeof(Canvas))]
    public class TwoGenericWatchControlConnector : Control
    {
        /// <summary>
        /// Distance in pixels beyond the first or last visible row at which the end of an
        /// off-screen node is placed. Example: a first row with centre Y=12 gives 12-100=-88, which
        /// AddConnection then clamps to 0.
        /// </summary>
        private const int OffsetIncaseNodeIsNotVisible = 100;
        private const string ItemsSourceName = "ItemsControlPart";
        private const string PanelCanvasName = "ConnectorsPanelPart";
        /// <summary>
        /// Found inside the ItemsControl's visual tree; its ActualHeight is the vertical range that
        /// lines are clipped to.
        /// </summary>
        private Canvas _connectorCanvas;
        private ItemsControl _itemsControl;
        /// <summary>
        /// Looked up inside LeftTree and RightTree by the first UpdateState that finds them; row
        /// positions are measured relative to these tree lists.
        /// </summary>
        private TreeList _leftTreeList;
        private TreeList _rightTreeList;
        /// <summary>
        /// Their ScrollChanged events request redraws, so the lines follow the rows as either tree
        /// scrolls.
        /// </summary>
        private ScrollViewer _leftScrollViewer;
        private ScrollViewer _rightScrollViewer;
        /// <summary>
        /// Set once a tree's scroll viewer is found and hooked; after that the lookup is skipped,
        /// so assigning a different LeftTree or RightTree does not repeat it.
        /// </summary>
        private bool _registeredToLeftTreeChanges;
        private bool _registeredToRightTreeChanges;
        /// <summary>
        /// Raised by every trigger; the constructor subscribes through a 100 ms throttle, so a
        /// burst of raises leads to a single UpdateState.
        /// </summary>
        private EventHandler _stateUpdating;


        /// <summary>
        /// Makes the control use the default style keyed by its own type, which supplies the
        /// template with the two named parts.
        /// </summary>
        static TwoGenericWatchControlConnector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TwoGenericWatchControlConnector),new FrameworkPropertyMetadata(typeof(TwoGenericWatchControlConnector)));
        }

        /// <summary>
        /// Collects connectors for one redraw and drops duplicates by exact start and end point.
        /// Highlighted or selected connectors and plain ones use separate sets. A plain line and an
        /// emphasized line over the same points are therefore both kept, while a second line of the
        /// same kind is dropped.
        /// </summary>
        private class ConnectedItemAggregator
        {
            private readonly HashSet<Tuple<Point, Point>> _existingSourceAndDestinationPositionHashSetForHiglighted = new HashSet<Tuple<Point, Point>>();
            private readonly HashSet<Tuple<Point, Point>> _existingSourceAndDestinationPositionHashSet = new HashSet<Tuple<Point, Point>>();
            private readonly ObservableCollection<ConnectorItem> _connectorItems = new ObservableCollection<ConnectorItem>();
            /// <summary>
            /// Kept in insertion order; UpdateViewInternal assigns it as the ItemsSource once all
            /// connections are processed.
            /// </summary>
            public ObservableCollection<ConnectorItem> ConnectorItems => _connectorItems;

            public bool TryAddConnector(ConnectorItem connectorItem)
            {
                // Selected counts as emphasized just like Highlighted, so both share one set.
                if (connectorItem.Highlighted || connectorItem.Selected)
                {
                    if (TryAddingConnectorToSet(_existingSourceAndDestinationPositionHashSetForHiglighted, connectorItem))
                    {
                        _connectorItems.Add(connectorItem);
                        return true;
                    }
                }
                else
                {
                    if (TryAddingConnectorToSet(_existingSourceAndDestinationPositionHashSet, connectorItem))
                    {
                        _connectorItems.Add(connectorItem);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns true only when the point pair was not yet in the set. Point equality is
            /// exact, so two lines that differ by a fraction of a pixel are both kept.
            /// </summary>
            private bool TryAddingConnectorToSet(HashSet<Tuple<Point, Point>> hashSet, ConnectorItem connectorItem)
            {
                var tupleItem = Tuple.Create(connectorItem.Start, connectorItem.End);
                if (!hashSet.Contains(tupleItem))
                {
                    return hashSet.Add(tupleItem);
                }

                return false;
            }
        }

        /// <summary>
        /// Bundles what the search-mode branch needs for one connection, so the three search-mode
        /// cases can pick the pieces they use. A new instance is built per connection, but all
        /// instances share the one aggregator.
        /// </summary>
        private class AddConnectionParameterHelper
        {
            public WatchTreeNodesConnection WatchTeeNodeConnection;
            public TreeListItem[] VisibleItemsAtLeftTree;
            public TreeListItem ItemFromLeftTree;
            /// <summary>
            /// IndexWithinRoot of the first and last visible left rows; used to decide whether an
            /// off-screen left node lies above or below the view.
            /// </summary>
            public int FirstVisibleLeftWatchTreeNodeIndex;
            public int LastVisibleLeftWatchTreeNodeIndex;
            public TreeListItem[] VisibleItemsAtRightTree;
            public TreeListItem ItemFromRightTree;
            public int FirstVisibleRightWatchTreeNodeIndex;
            public int LastVisibleRightWatchTreeNodeIndex;
            public bool LeftTreeInSearchMode;
            public bool RightTreeInSearchMode;
            public ConnectedItemAggregator ConnectorAggregator;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _itemsControl = GetTemplateChild(ItemsSourceName) as ItemsControl;
            if (_itemsControl != null)
            {
                // Starts with an empty collection so no lines show before the first redraw.
                _itemsControl.ItemsSource = new ObservableCollection<ConnectorItem>();
                // FindChild calls ApplyTemplate on every element it visits, so template-generated
                // children such as the items panel can be reached.
                _connectorCanvas = FindChild(_itemsControl, PanelCanvasName) as Canvas;
            }

            // Requests a redraw now that the parts are known. Each template application adds the
            // size and visibility handlers below again.
            FireStateUpdating();
            SizeChanged += OnSizeChanged;

            IsVisibleChanged += OnVisibleChanged;
        }

        private void FireStateUpdating()
        {
            _stateUpdating?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Depth-first search that returns the first element in visual-tree order whose Name
        /// matches. Returns null when nothing matches, when the parent is null, or when the name is
        /// null or empty.
        /// </summary>
        private static DependencyObject FindChild(DependencyObject parent, string name)
        {
            if (string.IsNullOrEmpty(name) || parent == null)
            {
                return null;
            }

            if (parent is FrameworkElement && (parent as FrameworkElement).Name == name)
            {
                return parent;
            }

            DependencyObject result = null;

            // Expands the template so the child count below includes template-generated children.
            if (parent is FrameworkElement)
            {
                (parent as FrameworkElement).ApplyTemplate();
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                result = FindChild(child, name);
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Both this handler and OnSizeChanged only request a throttled redraw; the sender is the
        /// control itself.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as TwoGenericWatchControlConnector)?.FireStateUpdating();
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            (sender as TwoGenericWatchControlConnector)?.FireStateUpdating();
        }

        /// <summary>
        /// The default is a shared empty sequence, so with no connections the canvas stays empty.
        /// </summary>
        public static readonly DependencyProperty TreeListConnectorsProperty = DependencyProperty.Register(
            nameof(TreeListConnectors), typeof(IEnumerable<WatchTreeNodesConnection>),
            typeof(TwoGenericWatchControlConnector),
            new PropertyMetadata(Enumerable.Empty<WatchTreeNodesConnection>(), OnTreeListConnectorsChanged));

        public IEnumerable<WatchTreeNodesConnection> TreeListConnectors
        {
            get { return (IEnumerable<WatchTreeNodesConnection>)GetValue(TreeListConnectorsProperty); }
            set { SetValue(TreeListConnectorsProperty, value); }
        }

        private static void OnTreeListConnectorsChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var connectorsControl = dependencyObject as TwoGenericWatchControlConnector;
            if (connectorsControl == null)
            {
                return;
            }

            // Either value may be null or a plain sequence; only values implementing
            // INotifyCollectionChanged get a subscription.
            var oldCollection = e.OldValue as IEnumerable;
            var newCollection = e.NewValue as IEnumerable;
            connectorsControl.OnWatchTeeNodeConnectionsChanged(oldCollection, newCollection);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so
        /// adding or removing connections in an observable collection redraws. Changes inside a
        /// collection without change notification appear only at the next redraw caused by another
        /// trigger.
        /// </summary>
        private void OnWatchTeeNodeConnectionsChanged(IEnumerable oldCollection, IEnumerable newCollection)
        {
            if (oldCollection != null)
            {
                var dependencyOldCollection = oldCollection as INotifyCollectionChanged;
                if (dependencyOldCollection != null)
                {
                    dependencyOldCollection.CollectionChanged -= NotifyCollectionChangedCollectionChanged;
                }
            }

            if (newCollection != null)
            {
                var dependencyNewCollection = newCollection as INotifyCollectionChanged;
                if (dependencyNewCollection != null)
                {
                    dependencyNewCollection.CollectionChanged += NotifyCollectionChangedCollectionChanged;
                }
            }

            FireStateUpdating();
        }

        private void NotifyCollectionChangedCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            FireStateUpdating();
        }

        public static readonly DependencyProperty LeftTreeProperty = DependencyProperty.Register(
            nameof(LeftTree), typeof(FluentGenericWatchControl), typeof(TwoGenericWatchControlConnector),
            new PropertyMetadata(null, OnLeftTreeChanged));

        public FluentGenericWatchControl LeftTree
        {
            get { return (FluentGenericWatchControl)GetValue(LeftTreeProperty); }
            set { SetValue(LeftTreeProperty, value); }
        }

        /// <summary>
        /// Assigning a tree only requests a redraw; the tree-list lookup in
        /// RegisterForLeftTreeChanges runs only until it first succeeds.
        /// </summary>
        private static void OnLeftTreeChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var connectorsControl = dependencyObject as TwoGenericWatchControlConnector;
            if (connectorsControl == null)
            {
                return;
            }

            connectorsControl.FireStateUpdating();
        }

        public static readonly DependencyProperty RightTreeProperty = DependencyProperty.Register(
            nameof(RightTree), typeof(FluentGenericWatchControl), typeof(TwoGenericWatchControlConnector),
            new PropertyMetadata(null, OnRightTreeChanged));

        public FluentGenericWatchControl RightTree
        {
            get { return (FluentGenericWatchControl)GetValue(RightTreeProperty); }
            set { SetValue(RightTreeProperty, value); }
        }

        private static void OnRightTreeChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var connectorsControl = dependencyObject as TwoGenericWatchControlConnector;
            connectorsControl?.FireStateUpdating();
        }

        /// <summary>
        /// Defaults to true. While false, UpdateState leaves the current lines in place and draws
        /// nothing new.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register(
            nameof(Active),
            typeof(bool),
            typeof(TwoGenericWatchControlConnector),
            new PropertyMetadata(true, OnActiveChanged));

        public bool Active
        {
            get { return (bool)GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        private static void OnActiveChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var connectorsControl = dependencyObject as TwoGenericWatchControlConnector;
            connectorsControl?.FireStateUpdating();
        }

        /// <summary>
        /// Runs on the dispatcher after the throttle. Scroll hooks are attached before any other
        /// check, so scrolling requests redraws even while the control is inactive or hidden.
        /// Inactive or non-visible controls keep their current lines. Otherwise the lines are
        /// cleared first, so any later early return leaves the canvas empty rather than showing
        /// lines at stale positions.
        /// </summary>
        internal void UpdateState()
        {
            RegisterForLeftTreeChanges();
            RegisterForRightTreeChanges();

            if (!Active)
            {
                return;
            }

            // Checks only this control's own Visibility property.
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            if (_itemsControl != null)
            {
                ClearAllConnectors();
            }

            if (LeftTree == null || RightTree == null)
            {
                return;
            }

            if (_connectorCanvas == null)
            {
                return;
            }

            // Nothing is drawn until both tree lists and both scroll viewers have been found; each
            // later trigger retries the lookup.
            if (_leftTreeList != null && _leftScrollViewer != null && _rightTreeList != null &&
                _rightScrollViewer != null)
            {
                UpdateViewInternal(TreeListConnectors);
            }
        }

        /// <summary>
        /// Finds the first TreeList below LeftTree and its first ScrollViewer, then hooks
        /// ScrollChanged so scrolling moves the lines. The handler is first removed from any
        /// earlier viewer, so a repeated attempt cannot hook the same viewer twice. The flag is set
        /// only when a viewer is found, so a failed lookup is retried on the next UpdateState.
        /// </summary>
        private void RegisterForLeftTreeChanges()
        {
            if (_registeredToLeftTreeChanges)
            {
                return;
            }

            if (_leftScrollViewer != null)
            {
                _leftScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }

            _leftTreeList = FindDescendent<TreeList>(LeftTree).FirstOrDefault();

            if (_leftTreeList != null)
            {
                _leftScrollViewer = FindDescendent<ScrollViewer>(_leftTreeList).FirstOrDefault();
                if (_leftScrollViewer != null)
                {
                    _leftScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
                    _registeredToLeftTreeChanges = true;
                }
            }
        }

        /// <summary>
        /// Mirror of RegisterForLeftTreeChanges for RightTree, sharing the same scroll handler.
        /// </summary>
        private void RegisterForRightTreeChanges()
        {
            if (_registeredToRightTreeChanges)
            {
                return;
            }

            if (_rightScrollViewer != null)
            {
                _rightScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }

            _rightTreeList = FindDescendent<TreeList>(RightTree).FirstOrDefault();

            if (_rightTreeList != null)
            {
                _rightScrollViewer = FindDescendent<ScrollViewer>(_rightTreeList).FirstOrDefault();
                if (_rightScrollViewer != null)
                {
                    _rightScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
                    _registeredToRightTreeChanges = true;
                }
            }
        }

        /// <summary>
        /// Scrolling either tree moves its rows, so every scroll requests a throttled redraw.
        /// </summary>
        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            FireStateUpdating();
        }

        /// <summary>
        /// Replaces the collection instead of emptying it, so the aggregator's collection from the
        /// previous redraw is not modified.
        /// </summary>
        private void ClearAllConnectors()
        {
            _itemsControl.ItemsSource = new ObservableCollection<ConnectorItem>();
        }

        /// <summary>
        /// Builds one redraw. It requires realized rows and a WatchTree model in both trees. It
        /// reads the IndexWithinRoot of the first and last visible rows of each tree and maps
        /// visible ExpressionTreeNodes to their rows. Each connection is then drawn as a full line,
        /// as a stub for an end scrolled away, or by the search-mode rules. A missing prerequisite
        /// returns before ItemsSource is assigned, leaving the empty collection set by UpdateState.
        /// </summary>
        private void UpdateViewInternal(IEnumerable<WatchTreeNodesConnection> watchTeeNodeConnections)
        {
            var visibleItemsAtLeftTree = GetVisibleTreeItemsContainersWithoutRoot(_leftTreeList);
            var visibleItemsAtRightTree = GetVisibleTreeItemsContainersWithoutRoot(_rightTreeList);
            // Without realized rows in both trees there is nothing to anchor lines or stubs to,
            // and the index helpers below need non-empty arrays.
            if (!visibleItemsAtLeftTree.Any() || !visibleItemsAtRightTree.Any())
            {
                return;
            }
            // The model must be a WatchTree because its IsInSearchMode flag selects the
            // search-mode branch.
            var leftWatchTree = _leftTreeList.Model as Visualizer.WatchTree.Model.WatchTree;
            if (leftWatchTree == null)
            {
                return;
            }
            var rightWatchTree = _rightTreeList.Model as Visualizer.WatchTree.Model.WatchTree;
            if (rightWatchTree == null)
            {
                return;
            }

            int firstWatchTreeNodeIndexWithinParentForLeft;
            // The index helpers return true on failure, so true here means abort.
            if (GetFirstVisibleWatchTreeNodeIndexWithinParent(visibleItemsAtLeftTree, out firstWatchTreeNodeIndexWithinParentForLeft))
            {
                return;
            }

            int lastWatchTreeNodeIndexWithinParentForLeft;
            if (GetLastWatchTreeNodeIndexWithinParent(visibleItemsAtLeftTree, out lastWatchTreeNodeIndexWithinParentForLeft))
            {
                return;
            }

            int firstWatchTreeNodeIndexWithinParentForRight;
            if (GetFirstVisibleWatchTreeNodeIndexWithinParent(visibleItemsAtRightTree, out firstWatchTreeNodeIndexWithinParentForRight))
            {
                return;
            }

            int lastWatchTreeNodeIndexWithinParentForRight;
            if (GetLastWatchTreeNodeIndexWithinParent(visibleItemsAtRightTree, out lastWatchTreeNodeIndexWithinParentForRight))
            {
                return;
            }

            // These maps let each connection find its row by node. A node with no realized row
            // maps to nothing, so the lookup returns null.
            var existingExpressionTreeNodesForLeftTree =
                MapExistingExpressionTreeNodesToTreeListItemForLeftTree(visibleItemsAtLeftTree);
            var existingExpressionTreeNodesForRightTree =
                MapExistingExpressionTreeNodesToTreeListItemForRightTree(visibleItemsAtRightTree);
            var connectorAggregator = new ConnectedItemAggregator();

            foreach (var watchTeeNodeConnection in watchTeeNodeConnections)
            {
                var itemFromLeftTree =
                    GetVisibleItemFromLeftTree(existingExpressionTreeNodesForLeftTree, watchTeeNodeConnection);
                var itemFromRightTree =
                    GetVisibleItemFromRightTree(existingExpressionTreeNodesForRightTree, watchTeeNodeConnection);
                // Neither end has a realized row, so neither a line nor a stub is drawn.
                if (itemFromLeftTree == null && itemFromRightTree == null)
                {
                    continue;
                }

                // leftNode and rightNode are null both when the row is missing and when its
                // DataContext is not a TreeNode.
                var leftNode = (itemFromLeftTree as FrameworkElement)?.DataContext as TreeNode;
                var rightNode = (itemFromRightTree as FrameworkElement)?.DataContext as TreeNode;

                // Reached when the left end has no row and the right row has no TreeNode
                // DataContext; this connection is skipped.
                if (itemFromLeftTree == null && rightNode == null)
                    continue;

                var connectionParameterHelper = new AddConnectionParameterHelper()
                {
                    WatchTeeNodeConnection = watchTeeNodeConnection,

                    VisibleItemsAtLeftTree = visibleItemsAtLeftTree,
                    ItemFromLeftTree = itemFromLeftTree,
                    FirstVisibleLeftWatchTreeNodeIndex = firstWatchTreeNodeIndexWithinParentForLeft,
                    LastVisibleLeftWatchTreeNodeIndex = lastWatchTreeNodeIndexWithinParentForLeft,

                    VisibleItemsAtRightTree = visibleItemsAtRightTree,
                    ItemFromRightTree = itemFromRightTree,
                    FirstVisibleRightWatchTreeNodeIndex = firstWatchTreeNodeIndexWithinParentForRight,
                    LastVisibleRightWatchTreeNodeIndex = lastWatchTreeNodeIndexWithinParentForRight,

                    LeftTreeInSearchMode = leftWatchTree.IsInSearchMode,
                    RightTreeInSearchMode = rightWatchTree.IsInSearchMode,
                    ConnectorAggregator = connectorAggregator,
                };

                // A missing end while a tree is in search mode follows the search-mode rules.
                // Without search mode, the code below treats the missing end as scrolled out of
                // view.
                if (leftNode == null || rightNode == null)
                {
                    if (leftWatchTree.IsInSearchMode || rightWatchTree.IsInSearchMode)
                    {
                        AddConnectionInCaseOfSearchMode(connectionParameterHelper);
                        continue;
                    }
                }

                // Left end off-screen, right end visible: draw a stub from above or below the left
                // rows, placed by the connection's LeftNodeIndex.
                if (itemFromLeftTree == null)
                {
                    AddConnectionWhenSourceNodeIsNotVisible(watchTeeNodeConnection, visibleItemsAtLeftTree,
                        itemFromRightTree, watchTeeNodeConnection.LeftNodeIndex, firstWatchTreeNodeIndexWithinParentForLeft,
                        lastWatchTreeNodeIndexWithinParentForLeft, connectorAggregator);
                    continue;
                }

                // Right end off-screen, left end visible: the stub ends above or below the right
                // rows, placed by RightNodeIndex.
                if (itemFromRightTree == null)
                {
                    AddConnectionWhenDestinationNodeIsNotVisible(watchTeeNodeConnection, visibleItemsAtRightTree,
                        itemFromLeftTree, watchTeeNodeConnection.RightNodeIndex, firstWatchTreeNodeIndexWithinParentForRight,
                        lastWatchTreeNodeIndexWithinParentForRight, connectorAggregator);
                    continue;
                }

                // Both rows are realized, so a full line is drawn between their midpoints.
                AddConnectionsByVisibleItems(itemFromLeftTree, itemFromRightTree,
                    watchTeeNodeConnection.Selected, watchTeeNodeConnection.Highlighted, connectorAggregator);
            }
            // Assigned only after every connection is added, so the view receives the finished
            // collection in one swap.
            _itemsControl.ItemsSource = connectorAggregator.ConnectorItems;
        }

        /// <summary>
        /// Selects a case by which trees are in search mode. The caller enters only when at least
        /// one tree reported search mode; if neither flag in the helper is set,
        /// InvalidOperationException is thrown.
        /// </summary>
        private void AddConnectionInCaseOfSearchMode(
            AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.LeftTreeInSearchMode && connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenBothTreeInSearchMode(connectionParameterHelper);
                return;
            }

            if (connectionParameterHelper.LeftTreeInSearchMode && !connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenOnlyLeftTreeInSearchMode(connectionParameterHelper);
                return;
            }

            if (!connectionParameterHelper.LeftTreeInSearchMode && connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenOnlyRightTreeInSearchMode(connectionParameterHelper);
                return;
            }

            throw new InvalidOperationException("We should never enter to the else state");
        }

        /// <summary>
        /// When both trees are in search mode, a line is drawn only if both rows are realized; no
        /// stub is drawn for a missing end.
        /// </summary>
        private void AddConnectionWhenBothTreeInSearchMode(
            AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromLeftTree == null ||
                connectionParameterHelper.ItemFromRightTree == null)
                return;

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree, connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// With only the left tree in search mode, a left end without a row is dropped. A missing
        /// right end still gets a stub from the first or last rows of the right tree.
        /// </summary>
        private void AddConnectionWhenOnlyLeftTreeInSearchMode(
            AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromLeftTree == null)
            {
                return;
            }

            if (connectionParameterHelper.ItemFromRightTree == null)
            {
                AddConnectionWhenDestinationNodeIsNotVisible(connectionParameterHelper.WatchTeeNodeConnection,
                    connectionParameterHelper.VisibleItemsAtRightTree, connectionParameterHelper.ItemFromLeftTree,
                    connectionParameterHelper.WatchTeeNodeConnection.RightNodeIndex,
                    connectionParameterHelper.FirstVisibleRightWatchTreeNodeIndex,
                    connectionParameterHelper.LastVisibleRightWatchTreeNodeIndex,
                    connectionParameterHelper.ConnectorAggregator);
                return;
            }

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree, connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// With only the right tree in search mode, a right end without a row is dropped. A missing
        /// left end still gets a stub from the first or last left rows.
        /// </summary>
        private void AddConnectionWhenOnlyRightTreeInSearchMode(
            AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromRightTree == null)
            {
                return;
            }

            if (connectionParameterHelper.ItemFromLeftTree == null)
            {
                AddConnectionWhenSourceNodeIsNotVisible(connectionParameterHelper.WatchTeeNodeConnection,
                    connectionParameterHelper.VisibleItemsAtLeftTree, connectionParameterHelper.ItemFromRightTree,
                    connectionParameterHelper.WatchTeeNodeConnection.LeftNodeIndex,
                    connectionParameterHelper.FirstVisibleLeftWatchTreeNodeIndex,
                    connectionParameterHelper.LastVisibleLeftWatchTreeNodeIndex,
                    connectionParameterHelper.ConnectorAggregator);
                return;
            }

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree, connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// Reads IndexWithinRoot from the first visible row's ExpressionTreeNode. Returns false on
        /// success; returns true with -1 when that node is missing. The array must be non-empty,
        /// since First throws on an empty one; UpdateViewInternal checks Any beforehand.
        /// </summary>
        private static bool GetFirstVisibleWatchTreeNodeIndexWithinParent(TreeListItem[] visibleItemsAtLeftTree,
            out int firstWatchTreeNodeIndexWithinParent)
        {
            var firstTreeListItem = visibleItemsAtLeftTree.First();
            var firstWatchTreeNode = (firstTreeListItem.DataContext as TreeNode)?.Tag as ExpressionTreeNode;
            if (firstWatchTreeNode == null)
            {
                firstWatchTreeNodeIndexWithinParent = -1;
                return true;
            }

            firstWatchTreeNodeIndexWithinParent = firstWatchTreeNode.IndexWithinRoot;
            return false;
        }

        /// <summary>
        /// Same as the first-row helper but reads the last visible row, again returning true with
        /// -1 when its node is missing.
        /// </summary>
        private static bool GetLastWatchTreeNodeIndexWithinParent(TreeListItem[] visibleItemsAtLeftTree,
            out int lastWatchTreeNodeIndexWithinParent)
        {
            var lastTreeListItem = visibleItemsAtLeftTree.Last();
            var lastWatchTreeNode = (lastTreeListItem.DataContext as TreeNode)?.Tag as ExpressionTreeNode;
            if (lastWatchTreeNode == null)
            {
                lastWatchTreeNodeIndexWithinParent = -1;
                return true;
            }

            lastWatchTreeNodeIndexWithinParent = lastWatchTreeNode.IndexWithinRoot;
            return false;
        }

        /// <summary>
        /// Maps each realized right row's ExpressionTreeNode to its row. Dictionary.Add throws if
        /// two rows carry nodes that compare equal.
        /// </summary>
        private static
            Dictionary<ExpressionTreeNode, TreeListItem>
            MapExistingExpressionTreeNodesToTreeListItemForRightTree(TreeListItem[] visibleItemsAtRightTree)
        {
            var existingExpressionTreeNodes = new Dictionary<ExpressionTreeNode, TreeListItem>();
            foreach (var item in visibleItemsAtRightTree)
            {
                var treeNode = (item as FrameworkElement)?.DataContext as TreeNode;
                var expressionTreeNode = treeNode?.Tag as ExpressionTreeNode;
                if (expressionTreeNode != null)
                {
                    existingExpressionTreeNodes.Add(expressionTreeNode, item);
                }
            }

            return existingExpressionTreeNodes;
        }

        /// <summary>
        /// Same mapping for the left tree's rows, with the same throw on equal nodes.
        /// </summary>
        private static
            Dictionary<ExpressionTreeNode, TreeListItem>
            MapExistingExpressionTreeNodesToTreeListItemForLeftTree(TreeListItem[] visibleItemsAtLeftTree)
        {
            var existingExpressionTreeNodes = new Dictionary<ExpressionTreeNode, TreeListItem>();
            foreach (var item in visibleItemsAtLeftTree)
            {
                var treeNode = (item as FrameworkElement)?.DataContext as TreeNode;
                var expressionTreeNode = treeNode?.Tag as ExpressionTreeNode;
                if (expressionTreeNode != null)
                {
                    existingExpressionTreeNodes.Add(expressionTreeNode, item);
                }
            }

            return existingExpressionTreeNodes;
        }

        /// <summary>
        /// Draws a stub for a connection whose left node has no realized row. The node's index is
        /// compared with the first and last visible left indices. The nearer one decides whether
        /// the stub starts 100 px above the first row or 100 px below the last; the stub ends at
        /// the visible right row. Example: visible indices 10 to 25 and node index 3 give distances
        /// 7 and 22, so the stub starts above. Equal distances pick the bottom.
        /// </summary>
        private void AddConnectionWhenSourceNodeIsNotVisible(
            WatchTreeNodesConnection watchTeeNodeConnection, TreeListItem[] visibleItemsAtLeftTree,
            TreeListItem itemFromRightTree, int expressionTreeNodeIndex,
            int firstWatchTreeNodeIndexWithinParent, int lastWatchTreeNodeIndexWithinParent,
            ConnectedItemAggregator connectorAggregator)
        {
            // Only ExpressionTreeNode ends have an index that can be compared with the visible
            // rows.
            if (!(watchTeeNodeConnection.LeftNode is ExpressionTreeNode))
            {
                return;
            }

            var watchTreeNodeIndex = expressionTreeNodeIndex;
            var offsetForDistanceFromFirstWatchTreeNode =
                Math.Abs(firstWatchTreeNodeIndexWithinParent - watchTreeNodeIndex);
            var offsetForDistanceFromLastWatchTreeNode =
                Math.Abs(lastWatchTreeNodeIndexWithinParent - watchTreeNodeIndex);

            if (offsetForDistanceFromFirstWatchTreeNode < offsetForDistanceFromLastWatchTreeNode)
            {
                var firstItem = visibleItemsAtLeftTree.First();
                var startPoint = GetLeftPointByTreeListItem(firstItem);
                // If this point lies above 0, AddConnection clamps it to the canvas top and marks
                // that end as clipped.
                var top = new Point(startPoint.X, startPoint.Y - OffsetIncaseNodeIsNotVisible);
                var destinationPoint = GetRightPointByTreeListItem(itemFromRightTree);
                AddConnectionsByPosition(top, destinationPoint, watchTeeNodeConnection.Selected,
                    watchTeeNodeConnection.Highlighted, connectorAggregator);
                return;
            }

            var lastItem = visibleItemsAtLeftTree.Last();
            var startPoint2 = GetLeftPointByTreeListItem(lastItem);
            var bottom = new Point(startPoint2.X, startPoint2.Y + OffsetIncaseNodeIsNotVisible);
            var destinationPoint2 = GetRightPointByTreeListItem(itemFromRightTree);
            AddConnectionsByPosition(bottom, destinationPoint2, watchTeeNodeConnection.Selected,
                watchTeeNodeConnection.Highlighted, connectorAggregator);
        }

        /// <summary>
        /// Mirror for a right node without a realized row. The stub starts at the visible left row
        /// and ends 100 px above the first or below the last visible right row, whichever index is
        /// nearer. Ties go to the bottom.
        /// </summary>
        private void AddConnectionWhenDestinationNodeIsNotVisible(
            WatchTreeNodesConnection watchTeeNodeConnection, TreeListItem[] visibleItemsAtRightTree,
            TreeListItem itemFromLeftTree, int expressionTreeNodeIndex,
            int firstWatchTreeNodeIndexWithinParent, int lastWatchTreeNodeIndexWithinParent,
            ConnectedItemAggregator connectorAggregator)
        {
            if (!(watchTeeNodeConnection.RightNode is ExpressionTreeNode))
            {
                return;
            }

            var watchTreeNodeIndex = expressionTreeNodeIndex;
            var offsetForDistanceFromFirstWatchTreeNode =
                Math.Abs(firstWatchTreeNodeIndexWithinParent - watchTreeNodeIndex);
            var offsetForDistanceFromLastWatchTreeNode =
                Math.Abs(lastWatchTreeNodeIndexWithinParent - watchTreeNodeIndex);

            if (offsetForDistanceFromFirstWatchTreeNode < offsetForDistanceFromLastWatchTreeNode)
            {
                var startPoint = GetLeftPointByTreeListItem(itemFromLeftTree);

                var firstItem = visibleItemsAtRightTree.First();
                var destinationPoint = GetRightPointByTreeListItem(firstItem);
                var destinationPointTop = new Point(destinationPoint.X,
                    destinationPoint.Y - OffsetIncaseNodeIsNotVisible);

                AddConnectionsByPosition(startPoint, destinationPointTop,
                    watchTeeNodeConnection.Selected, watchTeeNodeConnection.Highlighted, connectorAggregator);
                return;
            }

            var startPoint2 = GetLeftPointByTreeListItem(itemFromLeftTree);
            var lastItem = visibleItemsAtRightTree.Last();
            var destinationPoint2 = GetRightPointByTreeListItem(lastItem);
            var destinationPointBottom = new Point(destinationPoint2.X,
                destinationPoint2.Y + OffsetIncaseNodeIsNotVisible);

            AddConnectionsByPosition(startPoint2, destinationPointBottom,
                watchTeeNodeConnection.Selected, watchTeeNodeConnection.Highlighted, connectorAggregator);
        }

        /// <summary>
        /// Returns the realized left row for the connection's left node. Returns null when that
        /// node is not an ExpressionTreeNode or has no row in the current view.
        /// </summary>
        private static TreeListItem GetVisibleItemFromLeftTree(
            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodes,
            WatchTreeNodesConnection watchTeeNodeConnection)
        {
            var leftExpressionTreeNode = watchTeeNodeConnection.LeftNode as ExpressionTreeNode;
            if (leftExpressionTreeNode == null)
            {
                return null;
            }

            TreeListItem itemFromLeftTree = null;
            existingExpressionTreeNodes.TryGetValue(leftExpressionTreeNode, out itemFromLeftTree);
            return itemFromLeftTree;
        }

        /// <summary>
        /// Right-tree counterpart, with the same null cases.
        /// </summary>
        private static TreeListItem GetVisibleItemFromRightTree(
            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodes,
            WatchTreeNodesConnection watchTeeNodeConnection)
        {
            var rightExpressionTreeNode = watchTeeNodeConnection.RightNode as ExpressionTreeNode;
            if (rightExpressionTreeNode == null)
            {
                return null;
            }

            TreeListItem itemFromRightTree = null;
            existingExpressionTreeNodes.TryGetValue(rightExpressionTreeNode, out itemFromRightTree);
            return itemFromRightTree;
        }

        /// <summary>
        /// Full line between two realized rows, still subject to the canvas-range checks in
        /// AddConnectionsByPosition.
        /// </summary>
        private void AddConnectionsByVisibleItems(TreeListItem itemFromLeftTree, TreeListItem itemFromRightTree,
            bool selected, bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            var startPoint = GetLeftPointByTreeListItem(itemFromLeftTree);
            var endPoint = GetRightPointByTreeListItem(itemFromRightTree);
            AddConnectionsByPosition(startPoint, endPoint, selected, highlighted, connectorAggregator);
        }

        /// <summary>
        /// Discards lines that cannot be drawn within the canvas: both ends above it, both below
        /// it, or one above and the other below. Example with canvas height 300: start Y -20 and
        /// end Y 150 passes and is clipped later; start Y -20 and end Y 320 is discarded.
        /// </summary>
        private void AddConnectionsByPosition(Point startPoint, Point endPoint,
            bool selected, bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            var canvasHight = _connectorCanvas.ActualHeight;

            // Check for visibility! do we see this connection?
            if (startPoint.Y < 0 && canvasHight < endPoint.Y)
            {
                return;
            }

            if (endPoint.Y < 0 && canvasHight < startPoint.Y)
            {
                return;
            }

            if (startPoint.Y < 0 && endPoint.Y < 0)
            {
                return;
            }

            if (canvasHight < startPoint.Y && canvasHight < endPoint.Y)
            {
                return;
            }

            AddConnection(startPoint, endPoint, canvasHight, selected, highlighted, connectorAggregator);
        }

        /// <summary>
        /// Right end point: X is one pixel inside the control's right edge. Y is the row's top
        /// within the right TreeList, plus half the row height, plus 2. Example: width 200, row top
        /// 40, height 20 gives (199, 52).
        /// </summary>
        private Point GetRightPointByTreeListItem(TreeListItem itemFromRightTree)
        {
            return Point.Add(
                new Point(ActualWidth,
                    itemFromRightTree.TransformToAncestor(_rightTreeList).Transform(new Point(0, 0)).Y),
                new Vector(-1, itemFromRightTree.ActualHeight / 2 + 2));
        }

        /// <summary>
        /// Left end point: X = 1, and Y is computed as on the right side but relative to the left
        /// TreeList. Both Y values are used directly as canvas coordinates.
        /// </summary>
        private Point GetLeftPointByTreeListItem(TreeListItem itemFromLeftTree)
        {
            return Point.Add(
                new Point(0, itemFromLeftTree.TransformToAncestor(_leftTreeList).Transform(new Point(0, 0)).Y),
                new Vector(1, itemFromLeftTree.ActualHeight / 2 + 2));
        }

        /// <summary>
        /// Turns the points into a ConnectorItem. If both ends lie within 0 to the canvas height,
        /// both trailing flags are true. Otherwise exactly one end is outside, since
        /// AddConnectionsByPosition removed the other cases; that end is clamped to 0 or to the
        /// height and its flag is false. Example with height 300: (1,-88) to (199,52) becomes (1,0)
        /// to (199,52) with flags false, true.
        /// </summary>
        private void AddConnection(Point startPoint, Point endPoint, double canvasHight,
            bool selected, bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            if (0 <= startPoint.Y && 0 <= endPoint.Y &&
                    (startPoint.Y <= canvasHight && endPoint.Y <= canvasHight))
            {
                var connectorItem = new ConnectorItem(startPoint, endPoint, selected, highlighted, true, true);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (startPoint.Y < 0)
            {
                var start = new Point(startPoint.X, 0);
                var connectorItem = new ConnectorItem(start, endPoint, selected, highlighted, false, true);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (endPoint.Y < 0)
            {
                var end = new Point(endPoint.X, 0);
                var connectorItem = new ConnectorItem(startPoint, end, selected, highlighted, true, false);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (canvasHight < startPoint.Y)
            {
                var start = new Point(startPoint.X, canvasHight);
                var connectorItem = new ConnectorItem(start, endPoint, selected, highlighted, false, true);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (canvasHight < endPoint.Y)
            {
                var end = new Point(endPoint.X, canvasHight);
                var connectorItem = new ConnectorItem(startPoint, end, selected, highlighted, true, false);
                connectorAggregator.TryAddConnector(connectorItem);
            }
        }

        /// <summary>
        /// Returns the realized row containers of the first VirtualizingStackPanel under the tree
        /// list. Only rows whose TreeNode tag is an ExpressionTreeNode are kept. Returns an empty
        /// array when the list or the panel is missing.
        /// </summary>
        private static TreeListItem[] GetVisibleTreeItemsContainersWithoutRoot(TreeList treeList)
        {
            if (treeList == null)
            {
                return new TreeListItem[0];
            }

            var stackPanel = VisualTreeHelpers.FindFirstChild<VirtualizingStackPanel>(treeList);
            if (stackPanel == null)
            {
                return new TreeListItem[0];
            }

            return stackPanel.Children
                .OfType<TreeListItem>()
                .Where(i => ((i.DataContext as TreeNode)?.Tag as ExpressionTreeNode) != null)
                .ToArray();
        }

        /// <summary>
        /// Collects every visual descendant of type T; the callers use only the first.
        /// </summary>
        private static List<T> FindDescendent<T>(DependencyObject element) where T : DependencyObject
        {
            return VisualTreeHelpers.FindVisualChildren<T>(element, true);
        }

        /// <summary>
        /// Turns _stateUpdating into an observable. Throttle waits until no raise has occurred for
        /// 100 ms, then emits the last one. ObserveOnDispatcher moves that emission onto the
        /// dispatcher, because Throttle emits on a timer thread and UpdateState touches WPF
        /// elements. Each burst of triggers thus yields one redraw after it stops.
        /// </summary>
        public TwoGenericWatchControlConnector()
        {
            System.Reactive.Linq.Observable.FromEventPattern(h => _stateUpdating += h, h => _stateUpdating -= h)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOnDispatcher()
                .Subscribe(ep => UpdateState());
        }
    }
}

/*
 * Animates a watch tree row to its new place when its star toggle is pressed, then flips the row's
 * IsStarred flag. The mouse-down handler saves the clicked row's index, and GetTargetItem works
 * out the destination row from the node's starred state and its siblings. The clicked row and
 * every row it passes then slide with TranslateTransform storyboards, and the star flips only when
 * the clicked row's storyboard completes. An expanded clicked node is collapsed first, and the
 * work resumes from the container generator and layout events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Aga.Controls.Tree;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.UI.Utils;
using System.Windows.Interactivity;
using Application = System.Windows.Application;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.Behaviors
{
    /// <summary>
    /// This behavior is attached to an element inside the star toggle button of a tree list item,
    /// so that every time the button is pressed, the item is starred or unstarred, moving it
    /// to its new position with an animation.
    /// </summary>
    public class ListViewItemAnimationRunnerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Z-index the clicked row had before it was raised for the animation;
        /// AfterAllAnimationsComplited restores it.
        /// </summary>
        private int _originalZIndex;
        
        /// <summary>
        /// Set in OnAttached and refreshed on every click. It stays null if no toggle button or
        /// TreeList ancestor was found, and then both flag properties read false.
        /// </summary>
        private TreeList _treeList;
        /// <summary>
        /// Container index saved at click time. It is reused to find the row again after a deferred
        /// collapse, and it is the starting point of GetVisiblePosition.
        /// </summary>
        private int _clickedItemsIndex;
        /// <summary>
        /// True from the moment an expanded clicked node is collapsed until the LayoutUpdated that
        /// resumes starring. While it is set, the no-target path does not toggle the star.
        /// </summary>
        private bool _isWaitingToCollapseExpandedClickedNode;

        /// <summary>
        /// Stored on the TreeList rather than in the behavior, so every row's behavior under one
        /// TreeList sees the same value. A click on any row is therefore ignored while another row
        /// is animating.
        /// </summary>
        public static readonly DependencyProperty IsAnimationRunningProperty = DependencyProperty.RegisterAttached(
            "IsAnimationRunning", typeof(bool), typeof(ListViewItemAnimationRunnerBehavior), new PropertyMetadata(default(bool)));

        private static void SetIsAnimationRunning(DependencyObject element, bool value)
        {
            element.SetValue(IsAnimationRunningProperty, value);
        }

        public static bool GetIsAnimationRunning(DependencyObject element)
        {
            return (bool)element.GetValue(IsAnimationRunningProperty);
        }

        /// <summary>
        /// Reads false and ignores writes while _treeList is null.
        /// </summary>
        private bool IsAnimationRunning
        {
            get => _treeList != null && GetIsAnimationRunning(_treeList);
            set
            {
                if (_treeList != null)
                {
                    SetIsAnimationRunning(_treeList, value);
                }
            }
        }
        
        /// <summary>
        /// OnAttached sets this on the TreeList. A click is ignored while it reads false.
        /// </summary>
        public static readonly DependencyProperty IsTreeListInitializedProperty = DependencyProperty.RegisterAttached(
            "IsTreeListInitialized", typeof(bool), typeof(ListViewItemAnimationRunnerBehavior), new PropertyMetadata(default(bool)));

        private static void SetIsTreeListInitialized(DependencyObject element, bool value)
        {
            element.SetValue(IsTreeListInitializedProperty, value);
        }
        
        private static bool GetIsTreeListInitialized(DependencyObject element)
        {
            return (bool)element.GetValue(IsTreeListInitializedProperty);
        }

        private bool IsTreeListInitialized
        {
            get => _treeList != null && GetIsTreeListInitialized(_treeList);
            set
            {
                if (_treeList != null)
                {
                    SetIsTreeListInitialized(_treeList, value);
                }
            }
        }


        protected override void OnAttached()
        {
            base.OnAttached();

            // Try to find the toggle button, that expands the nested items, in the parent hierarchy.
            ToggleButton toggleButton = VisualTreeHelpers.TryFindParent<ToggleButton>(AssociatedObject);

            // If the button was not found, return
            if (toggleButton == null)
            {
                return;
            }

            // Add event handler to the mouse down button
            toggleButton.PreviewMouseDown += PreviewMouseDownHandler;

            // Try to find the TreeList in the parent hierarchy.
            _treeList = VisualTreeHelpers.TryFindParent<TreeList>(AssociatedObject);
            
            if (_treeList != null)
            {
                IsTreeListInitialized = true;
            }
        }

        /// <summary>
        /// This is the handler for the "PreviewMouseDown" event of the toggle button. Every time the user
        /// presses the mouse button on top of it, this method is called and starts starring the
        /// containing tree list item.
        /// </summary>
        private void PreviewMouseDownHandler(object sender, MouseButtonEventArgs routedEventArgs)
        {
            try
            {
                // Marked handled before any check, so the toggle button never receives the press,
                // even when starring is refused below.
                routedEventArgs.Handled = true;

                // If animation is running or the tree list was not initialized (in case the tree list was not shown yet) - abort
                if (IsAnimationRunning || !IsTreeListInitialized)
                {
                    return;
                }

                // Try to find the list view item if possible
                TreeListItem treeListItem = VisualTreeHelpers.TryFindParent<TreeListItem>(AssociatedObject);
                
                // If the list view item was not found, return
                if (treeListItem == null)
                {
                    return;
                }

                // Re-resolved from the clicked row, so the index below and all later lookups use
                // the TreeList that contains that row.
                _treeList = VisualTreeHelpers.TryFindParent<TreeList>(treeListItem);

                if (_treeList == null)
                {
                    return;
                }
                
                // -1 if the generator does not know this container.
                _clickedItemsIndex = _treeList.ItemContainerGenerator.IndexFromContainer(treeListItem);

                PerformStarringWithOrWithoutAnimations(treeListItem);
            }
            catch (Exception e)
            {
                // Failures are logged without showing the error UI.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while starring", e);
            }
        }

        /// <summary>
        /// Picks one of three outcomes: no target row, a target at the clicked row's own index, or
        /// an animated move. ListViewOnLayoutUpdated calls this again after a deferred collapse.
        /// </summary>
        private void PerformStarringWithOrWithoutAnimations(TreeListItem treeListItem)
        {
            TreeListItem clickedItem = treeListItem;
            TreeListItem targetItem = GetTargetItem(clickedItem);
            if (targetItem == null)
            {
                // GetTargetItem may just have collapsed the clicked node and set this flag. In
                // that case the toggle is left to ListViewOnLayoutUpdated, which calls this method
                // again.
                if (!_isWaitingToCollapseExpandedClickedNode)
                {
                    StarListViewItemAfterAnimationDone(clickedItem);
                    IsAnimationRunning = false;
                }

                return;
            }

            int sourceIndex = _clickedItemsIndex;
            int targetIndex = _treeList.ItemContainerGenerator.IndexFromContainer(targetItem);
            
            // Equal indexes mean the row already sits where it would go, so the star flips without
            // motion.
            if (targetIndex != sourceIndex)
            {
                PerformStarringWithAnimation(clickedItem, targetItem, sourceIndex, targetIndex);
                return;
            }

            StarListViewItemAfterAnimationDone(clickedItem);
        }

        /// <summary>
        /// Example: source 2 and target 5 slide the clicked row down by the gap between bottom
        /// edges, move rows 3 to 5 up by one row height, and take 0.075 s.
        /// </summary>
        private void PerformStarringWithAnimation(TreeListItem clickedItem, TreeListItem targetItem, int sourceIndex, int targetIndex)
        {
            // Save the original z-index to be restored later
            _originalZIndex = Panel.GetZIndex(clickedItem);
                
            // Move the dragged item to the front
            Panel.SetZIndex(clickedItem, int.MaxValue);
                
            // Gives the moving row the theme's mouse-over background while it slides.
            Brush animationBackground = (Brush) Application.Current.Resources[ThemeResourcesList.ListItemBackgroundMouseOverBrushKey];
            clickedItem.Background = animationBackground;
            
            TimeSpan animationClockDuration = GedDuration(sourceIndex, targetIndex);

            Func<DoubleAnimation> clickedItemDoubleAnimationCreator = CreateClickedItemAnimation(clickedItem, targetItem, animationClockDuration);
            Func<DoubleAnimation> doubleAnimationCreator = CreateRangeAnimation(clickedItem, _treeList, animationClockDuration, sourceIndex, targetIndex);
            
            var manyAnimatedItems = GetRangeAnimationItems(_treeList, sourceIndex, targetIndex);
            // Set before either storyboard starts; it is cleared only when the clicked row's
            // storyboard completes.
            IsAnimationRunning = true;

            //Run clicked item animation
            StartTranslateTransformAnimationStoryboard(clickedItemDoubleAnimationCreator, (_, __) => AfterAllAnimationsComplited(clickedItem), clickedItem);
            
            //Run range animation
            StartTranslateTransformAnimationStoryboard(doubleAnimationCreator, (sender, args) => {}
            /* we do not need to wait for range animation */,  manyAnimatedItems);
        }
        
        /// <summary>
        /// Returns the rows the clicked row passes, including the target and excluding the clicked
        /// row. Source 2 and target 5 give Range(3, 3), which is rows 3, 4 and 5; source 5 and
        /// target 2 give Range(2, 3), which is rows 2, 3 and 4. Rows without a generated container
        /// or that are not visible are dropped.
        /// </summary>
        private ListViewItem[] GetRangeAnimationItems(TreeList listView, int sourceIndex, int targetIndex)
        {
            return Enumerable.Range(targetIndex > sourceIndex ? sourceIndex + 1 : targetIndex, 
                                    Math.Abs(targetIndex - sourceIndex))
                             .Select(elementIndex => listView.ItemContainerGenerator.ContainerFromIndex(elementIndex))
                             .OfType<ListViewItem>()
                             .Where(item => item.IsVisible).ToArray();
        }

        private Func<DoubleAnimation> CreateRangeAnimation(TreeListItem clickedItem, TreeList listView, TimeSpan duration, int sourceIndex, int targetIndex)
        {
            // The target of the range's animation is the clicked item's height, not the height of each of 
            // the items in the range
            Rect rec = GetBoundsInParentCoordinateSpace(clickedItem, listView);

            // Rows shift by one clicked-row height, up when the clicked row moves down and down
            // when it moves up. FillBehavior.Stop drops the offset once the animation ends.
            return () => new DoubleAnimation(0, rec.Height * (targetIndex > sourceIndex ? -1 : 1), duration) {FillBehavior = FillBehavior.Stop};
        }

        private Func<DoubleAnimation> CreateClickedItemAnimation(TreeListItem clickedItem, TreeListItem targetItem, TimeSpan duration)
        {
            double dist = GetAnimationTargetDistance(_treeList, clickedItem, targetItem);
            // No FillBehavior is set, so the default HoldEnd keeps the clicked row at its end
            // offset.
            return () => new DoubleAnimation(0, dist, duration);
        }

        /// <summary>
        /// 25 ms per row travelled, with a minimum of one row: a gap of 0 or 1 gives 0.025 s, and a
        /// gap of 4 gives 0.1 s.
        /// </summary>
        private TimeSpan GedDuration(int sourceIndex, int targetIndex)
        {
            int dist = Math.Abs(targetIndex - sourceIndex);
            double i = dist < 2 ? 1 : dist;
            return TimeSpan.FromSeconds(.025 * i);
        }

        /// <summary>
        /// Runs from the clicked row's storyboard Completed event; nothing waits for the range
        /// storyboard.
        /// </summary>
        private void AfterAllAnimationsComplited(TreeListItem clickedItem)
        {
            // Restore clicked item's z-index
            Panel.SetZIndex(clickedItem, _originalZIndex);
            IsAnimationRunning = false;

            StarListViewItemAfterAnimationDone(clickedItem);
        }

        /// <summary>
        /// Starts a translate transform (Y axis only) animation on the specified elements.
        /// </summary>
        /// <param name="getAnimation">Creates the animation for each element.</param>
        /// <param name="storyboardCompletedHandler">Called when the storyboard completes.</param>
        /// <param name="animationTargetElements">The elements to animate.</param>
        private void StartTranslateTransformAnimationStoryboard(Func<DoubleAnimation> getAnimation, EventHandler storyboardCompletedHandler, params FrameworkElement[] animationTargetElements)
        {
            Storyboard storyboard = new Storyboard();
            // Every element in one call shares a single TranslateTransform. Each call's creator
            // returns the same from and to values for every element, so they all move together.
            TranslateTransform transform = new TranslateTransform();

            foreach (FrameworkElement element in animationTargetElements)
            {
                // Replaces any render transform the element already had.
                element.RenderTransform = transform;

                DoubleAnimation upAnimation = getAnimation();

                Storyboard.SetTarget(upAnimation, element);
                Storyboard.SetTargetProperty(upAnimation, new PropertyPath(
                    "(UIElement.RenderTransform).(TranslateTransform.Y)"));

                storyboard.Children.Add(upAnimation);
            }

            // Subscribed before Begin so the handler is in place when the storyboard ends.
            storyboard.Completed += storyboardCompletedHandler;
            storyboard.Begin();
        }

        /// <summary>
        /// Returns null when the node has no ExpressionTreeNode, when there is no target, or when
        /// the clicked node was just collapsed. The caller tells the last case apart by
        /// _isWaitingToCollapseExpandedClickedNode.
        /// </summary>
        private TreeListItem GetTargetItem(TreeListItem clickedItem)
        {
            ExpressionTreeNode etn = clickedItem.Node.Tag as ExpressionTreeNode;
            if (etn == null)
            {
                return null;
            }

            int animationTargetIndex = GetAnimationTargetIndex(_clickedItemsIndex, etn);

            if (animationTargetIndex == -1)
            {
                return null;
            }
            
            return (TreeListItem)_treeList.ItemContainerGenerator.ContainerFromIndex(animationTargetIndex);
        }

        /// <summary>
        /// Positive when the target's bottom edge is lower. A source bottom at Y 40 and a target
        /// bottom at Y 100 give 60, so the clicked row slides 60 units down.
        /// </summary>
        private double GetAnimationTargetDistance(ListView parent, TreeListItem sourceItem, TreeListItem targetItem)
        {
            Rect targetBounds = GetBoundsInParentCoordinateSpace(targetItem, parent);
            Rect sourceBounds = GetBoundsInParentCoordinateSpace(sourceItem, parent);

            return targetBounds.BottomLeft.Y - sourceBounds.BottomLeft.Y;
        }

        private int GetAnimationTargetIndex(int currentClickedItemIndex, ExpressionTreeNode etn)
        {
            // The Items entry at the clicked container's index is taken as the clicked TreeNode.
            TreeNode currentClickedNode = (TreeNode) _treeList.Items[currentClickedItemIndex];
            TreeNode parent = currentClickedNode.Parent;
            TreeNode animationTargetNode = GetAnimationTargetTreeNode(etn, parent, currentClickedNode);
            if (animationTargetNode == null)
            {
                return -1;
            }
            // An expanded clicked node is collapsed, and -1 defers the whole move until the
            // generator has rebuilt the containers and a layout pass has run.
            if (currentClickedNode.IsExpanded)
            {
                currentClickedNode.IsExpanded = false;
                _isWaitingToCollapseExpandedClickedNode = true;
                // Unsubscribed in ItemContainerGeneratorOnStatusChanged once the containers are
                // generated.
                _treeList.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
                return -1;
            }

            // When the target node has no container, the row is found by scanning from the clicked
            // row instead.
            TreeListItem listItem = _treeList.ItemContainerGenerator.ContainerFromItem(animationTargetNode) as TreeListItem;
            if (listItem != null)
            {
                return GetActualAnimationTargetIndex(currentClickedItemIndex, currentClickedNode, listItem);
            }
            return GetVisiblePosition(currentClickedNode);
        }

        /// <summary>
        /// Prefers the target container's index. When the target lies below and is expanded, the
        /// index moves past its visible children, and the scan result wins if it is smaller.
        /// Example: a target at 5 whose GetIndexOfLastChild is 2 gives 8; a scan result of 6
        /// returns 6, and a scan result of 9 returns 8.
        /// </summary>
        private int GetActualAnimationTargetIndex(int currentClickedItemIndex, TreeNode currentClickedNode, TreeListItem listItem)
        {
            int index = GetVisiblePosition(currentClickedNode);
            int targetIndex = _treeList.ItemContainerGenerator.IndexFromContainer(listItem);
            
            if (listItem.Node.IsExpanded && targetIndex > currentClickedItemIndex)
            {
                int indexOfLastChild = GetIndexOfLastChild(listItem.Node);
                
                targetIndex += indexOfLastChild + 1;
                if (index >= targetIndex)
                {
                    index = targetIndex;
                }
            }

            else if (targetIndex > -1)
            {
                // A target row that is not expanded or lies above is used as is; an unknown
                // container (-1) keeps the scan result.
                index = targetIndex;
            }

            return index;
        }

        /// <summary>
        /// Scans row by row from _clickedItemsIndex, downward when the node is starred and upward
        /// otherwise. Hidden rows and rows with no height are skipped, and row 0 is taken at once.
        /// Every other row with a visible ExpressionTreeNode overwrites the result, so the result
        /// is the last such row reached before a boundary or an ungenerated container, or -1 if
        /// there is none.
        /// </summary>
        private int GetVisiblePosition(TreeNode currentClickedNode)
        {
            int targetActualIndex = -1;
            if (!(currentClickedNode.Tag is ExpressionTreeNode etn))
            {
                return targetActualIndex;
            }
            bool ascending = etn.IsStarred;
            int newPoss = _clickedItemsIndex;
            var nodes = _treeList.Items.Cast<TreeNode>().ToList();
            
            int difference = ascending ? 1: -1;
            // This loop is basically the GetAnimationTargetIndex logic, but instead of
            // skipping at first, it searches for the next visible item until it match a criteria or 
            // it hits the boundaries.
                do
                {
                    newPoss= newPoss + difference;
                    if (newPoss < 0 || newPoss >= nodes.Count)
                    {
                        break;
                    }
                    TreeListItem listItem = _treeList.ItemContainerGenerator.ContainerFromItem(nodes[newPoss]) as TreeListItem;
                    if (listItem == null)
                    {
                        break;
                    }
                    Rect rec = GetBoundsInParentCoordinateSpace(listItem, _treeList);

                    // continue in a do-while jumps to the while test, so a skipped row still goes
                    // through the boundary check.
                    if (!listItem.IsVisible || rec.Height <= 0)
                    {
                        continue;
                    }
                    
                    if (newPoss == 0)
                    {
                        targetActualIndex = newPoss;
                        break;
                    }
                    
                    ExpressionTreeNode animationTargetEtn = listItem.Node.Tag as ExpressionTreeNode;
                    if (animationTargetEtn != null && !animationTargetEtn.NodeShouldBeInvisible)
                    {
                        targetActualIndex = newPoss;
                    }
                }

                while (newPoss > 0 && newPoss < nodes.Count - 1);
            
            return targetActualIndex;
        }

        /// <summary>
        /// Waits for the containers to be generated after the collapse, then waits for one more
        /// layout pass so row positions reflect the collapsed node before anything is measured.
        /// </summary>
        private void ItemContainerGeneratorOnStatusChanged(object sender, EventArgs eventArgs)
        {
            if (_treeList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                _treeList.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorOnStatusChanged;
                _treeList.LayoutUpdated += ListViewOnLayoutUpdated;
            }
        }

        private void ListViewOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            // One-shot: unsubscribed first so later layout passes don't rerun starring.
            _treeList.LayoutUpdated -= ListViewOnLayoutUpdated;
            // Finds the clicked row again by the index saved at click time, because the collapse
            // rebuilt the containers.
            TreeListItem clickedListItem = _treeList.ItemContainerGenerator.ContainerFromIndex(_clickedItemsIndex) as TreeListItem;
            // Cleared before the rerun so the no-target path may toggle the star this time.
            _isWaitingToCollapseExpandedClickedNode = false;
            PerformStarringWithOrWithoutAnimations(clickedListItem);
        }

        /// <summary>
        /// Returns the position of the last visible child within the child list, plus the same
        /// value, computed recursively, for each expanded visible child. Example: visible children
        /// a, b and c, with b expanded and giving 1, yield 2 + 1 = 3. Children without an
        /// ExpressionTreeNode are ignored.
        /// </summary>
        private int GetIndexOfLastChild(TreeNode node)
        {
            int indexOfLastChild = 0;
            int temp = 0;
            var treeNodes = (from TreeNode n in node.GetChildren() select n).ToList();
            
            for (int i = 0; i < treeNodes.Count; i++)
            {
                // i is the real last index, if we will assume that it includes nodes,
                // that in the actual view are not visible
                if (!(treeNodes[i].Tag is ExpressionTreeNode etn))
                {
                    continue;
                }
                
                if (!etn.NodeShouldBeInvisible)
                {
                    temp = i;
                    if (treeNodes[i].IsExpanded)
                    {
                        indexOfLastChild += GetIndexOfLastChild(treeNodes[i]);
                    }
                }
            }

            return temp + indexOfLastChild;
        }

        /// <summary>
        /// Starring targets the first unstarred visible sibling. Unstarring targets the visible
        /// sibling found next to a matching hidden sibling.
        /// </summary>
        private TreeNode GetAnimationTargetTreeNode(ExpressionTreeNode etn, TreeNode parent, TreeNode currentClickedNode)
        {
            if (!etn.IsStarred)
            {
                return GetTopMostVisibleNotStarredNode(parent);
            }
            return GetReturnTargetItem(parent, currentClickedNode);
        }
        
        /// <summary>
        /// Tries to get the top most node that isn't starred.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <returns>The top most node that isn't starred, or <see langword="null" />, if not found.</returns>
        private static TreeNode GetTopMostVisibleNotStarredNode(TreeNode parent)
        {
            return parent.GetChildren().FirstOrDefault(IsNodeNotStarredAndVisible);
        }

        /// <summary>
        /// Looks for a sibling marked NodeShouldBeInvisible whose display text equals the clicked
        /// node's, then returns the nearest visible sibling at or above it. Returns null when there
        /// is no such sibling or the clicked node has no ExpressionTreeNode.
        /// </summary>
        private TreeNode GetReturnTargetItem(TreeNode parent, TreeNode currentClickedNode)
        {
            List<TreeNode> currentClickedNodeParentTree = (from TreeNode n in parent.GetChildren() select n).ToList();
            if (!(currentClickedNode.Tag is ExpressionTreeNode currentClickedEtn))
            {
                return null;
            }

            for (int i = 0; i < currentClickedNodeParentTree.Count; i++)
            {
                if (!(currentClickedNodeParentTree[i].Tag is ExpressionTreeNode etn))
                {
                    continue;
                }
                if (etn.NodeShouldBeInvisible && etn.NodeDisplayText.Equals(currentClickedEtn.NodeDisplayText))
                {
                    return FindUpperVisibleItem(currentClickedNodeParentTree, i);
                }
            }

            return null;
        }

        /// <summary>
        /// Searches upward from the given index, inclusive; null if every entry down to index 0 is
        /// hidden or lacks an ExpressionTreeNode.
        /// </summary>
        private TreeNode FindUpperVisibleItem(List<TreeNode> currentClickedNodeParentTree, int nonVisibleItemIndex)
        {
            // We are looking for the upper visible item.
            for (int i = nonVisibleItemIndex; i > -1; i--)
            {
                ExpressionTreeNode etn = currentClickedNodeParentTree[i].Tag as ExpressionTreeNode;
                if (etn != null && !etn.NodeShouldBeInvisible)
                {
                    return currentClickedNodeParentTree[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Root nodes and nodes without an ExpressionTreeNode never qualify.
        /// </summary>
        private static bool IsNodeNotStarredAndVisible(TreeNode treeNode)
        {
            if (treeNode.Tag is RootTreeNode)
            {
                return false;
            }

            var item = treeNode.Tag as ExpressionTreeNode;
            if (item != null && !item.IsStarred && !item.NodeShouldBeInvisible)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// This is the only place the star changes. It runs after the move, or at once when no move
        /// is needed; a null row or a node without an ExpressionTreeNode is ignored.
        /// </summary>
        private void StarListViewItemAfterAnimationDone(TreeListItem clickedItem)
        {
            if (clickedItem != null)
            {
                ExpressionTreeNode etn = clickedItem.Node.Tag as ExpressionTreeNode;
                if (etn != null)
                {
                    etn.IsStarred = !etn.IsStarred;
                }
            }
        }

        /// <summary>
        /// Uses ActualWidth and ActualHeight, so an element that has not been laid out reports zero
        /// size. GetVisiblePosition relies on that to skip rows.
        /// </summary>
        private Rect GetBoundsInParentCoordinateSpace(FrameworkElement element, FrameworkElement parent)
        {
            Point topLeft = element.TranslatePoint(new Point(0, 0), parent);
            return new Rect(topLeft.X, topLeft.Y, element.ActualWidth, element.ActualHeight);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Try to find the toggle button, that expands the nested items, in the parent hierarchy.
            ToggleButton toggleButton = VisualTreeHelpers.TryFindParent<ToggleButton>(AssociatedObject);

            // If the button was not found, return
            if (toggleButton == null)
            {
                return;
            }
            // Remove the event handler from the mouse down button
            toggleButton.PreviewMouseDown -= PreviewMouseDownHandler;
        }
    }
}

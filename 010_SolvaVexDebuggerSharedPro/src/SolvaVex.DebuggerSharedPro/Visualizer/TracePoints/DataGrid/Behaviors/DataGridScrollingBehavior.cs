/*
 * Keeps an Xceed DataGridControl scrolled to the bottom as items arrive, but only while the user
 * is already at the bottom. On Loaded it finds the grid's ScrollViewer and records, on every
 * scroll, whether the view sits at the end. When the items source changes, it subscribes to the
 * source collection's change notifications. On each notification it queues a scroll to the bottom
 * if the bottom flag is set.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.DataGrid;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.DataGrid
{
  public class DataGridScrollingBehavior : Behavior<DataGridControl>
  {
    private ScrollViewer _viewer;
    private INotifyCollectionChanged _collection;
    /// <summary>
    /// Updated on every ScrollChanged event and read when the collection changes.
    /// </summary>
    private bool _isBottom;

    protected override void OnAttached()
    {
      base.OnAttached();
      AssociatedObject.Loaded += AssociatedObjectLoaded;
      AssociatedObject.ItemsSourceChangeCompleted += AssociatedObjectItemsSourceChangeCompleted;
    }

    /// <summary>
    /// Assumes Loaded has already run and set _viewer.
    /// </summary>
    protected override void OnDetaching()
    {
      _viewer.ScrollChanged -= ViewerScrollChanged;
      AssociatedObject.ItemsSourceChangeCompleted -= AssociatedObjectItemsSourceChangeCompleted;
      base.OnDetaching();
    }

    private void AssociatedObjectItemsSourceChangeCompleted(object sender, System.EventArgs e)
    {
      // Looks through the DataGridCollectionView to its source collection, since that source is
      // what raises CollectionChanged. A source that is not INotifyCollectionChanged, or a
      // non-view ItemsSource, unhooks the stored collection.
      var collectionView = AssociatedObject.ItemsSource as DataGridCollectionView;
      if (collectionView != null)
      {
        var collection = collectionView.SourceCollection as INotifyCollectionChanged;
        if (collection != null)
        {
          collection.CollectionChanged += CollectionCollectionChanged;
          _collection = collection;
        }
        else if (_collection != null)
        {
          _collection.CollectionChanged -= CollectionCollectionChanged;
          _collection = null;
        }
      }
      else if (_collection != null)
      {
        _collection.CollectionChanged -= CollectionCollectionChanged;
        _collection = null;
      }
    }

    private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
    {
      // One-shot: the grid can load again after being re-parented, and this keeps a second
      // ScrollChanged subscription from being added.
      AssociatedObject.Loaded -= AssociatedObjectLoaded;
      // The grid's visual tree must contain a ScrollViewer; otherwise _viewer is null and the next
      // line throws.
      _viewer = GetChildOfType<ScrollViewer>(AssociatedObject);
      _viewer.ScrollChanged += ViewerScrollChanged;
    }

    private void CollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (_isBottom)
        AssociatedObject.Dispatcher.BeginInvoke(new System.Action(() => _viewer.ScrollToBottom()), DispatcherPriority.Background);
    }

    private void ViewerScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // Example: ScrollableHeight 200 and offset 200 give true. When the content fits (height 0,
      // offset 0) the result is false, so a grid that cannot scroll yet does not auto-follow. The
      // 0.0001 tolerance absorbs floating-point error in the offsets.
      _isBottom = System.Math.Abs(_viewer.ScrollableHeight - e.VerticalOffset) < 0.0001 && e.VerticalOffset > 0;
    }

    /// <summary>
    /// Depth-first search: each child is tested, and then searched into, before its next sibling.
    /// It returns the first match found, or null.
    /// </summary>
    private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj == null) return null;

      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
      {
        var child = VisualTreeHelper.GetChild(depObj, i);
        var result = (child as T) ?? GetChildOfType<T>(child);
        if (result != null) return result;
      }
      return null;
    }
  }
}

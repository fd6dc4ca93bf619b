/*
 * Applies or clears a row filter on an Xceed grid's DataGridCollectionView according to the
 * FilterState dependency property. Setting FilterState to ApplyFilter installs FilterPredicate as
 * the view's filter and moves the state to Filtered. Setting it to None removes the filter. The
 * same logic also runs on attach, so a state bound before attachment still takes effect.
 */
using System.Windows;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;


namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.DataGrid
{
  public class DataGridTextFilterBehavior : Behavior<DataGridControl>
  {
    protected override void OnAttached()
    {
      base.OnAttached();
      FilterGrid();
    }

    /// <summary>
    /// The change callback re-runs FilterGrid every time FilterState changes, including the change
    /// that FilterGrid makes itself.
    /// </summary>
    public static readonly DependencyProperty FilterStateProperty = DependencyProperty.Register("FilterState", typeof(FilterState), typeof(DataGridTextFilterBehavior), new PropertyMetadata(FilterState.None, FilteredPropertyChanged));
    public FilterState FilterState
    {
      get => (FilterState)GetValue(FilterStateProperty);
      set => SetValue(FilterStateProperty, value);
    }
    private static void FilteredPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      (dependencyObject as DataGridTextFilterBehavior)?.FilterGrid();
    }

    /// <summary>
    /// No change callback is registered, so assigning a new predicate alone does not re-filter the
    /// grid; FilterState must change as well.
    /// </summary>
    public static readonly DependencyProperty FilterPredicateProperty = DependencyProperty.Register("FilterPredicate", typeof(System.Predicate<object>), typeof(DataGridTextFilterBehavior));
    public System.Predicate<object> FilterPredicate
    {
      get => (System.Predicate<object>)GetValue(FilterPredicateProperty);
      set => SetValue(FilterPredicateProperty, value);
    }

    private void FilterGrid()
    {
      // FilterPredicate must be set even to clear the filter; while it is null, state changes have
      // no effect on the grid.
      if (AssociatedObject != null && FilterPredicate != null)
      {
        var collectionView = AssociatedObject.ItemsSource as DataGridCollectionView;
        if (collectionView != null)
        {
          if (FilterState == FilterState.ApplyFilter)
          {
            collectionView.Filter = FilterPredicate;
            // This write re-enters FilterGrid through the callback. Filtered matches neither
            // branch, so the recursion stops there.
            FilterState = FilterState.Filtered;
          }
          else if (FilterState == FilterState.None)
            collectionView.Filter = null;
        }
      }
    }
  }
}

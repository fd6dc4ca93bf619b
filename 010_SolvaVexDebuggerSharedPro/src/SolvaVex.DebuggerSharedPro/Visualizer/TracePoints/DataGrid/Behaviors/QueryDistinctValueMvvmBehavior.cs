/*
 * Lets a view model supply distinct values for one item property of an Xceed
 * DataGridCollectionViewSource. The behavior subscribes the bound EventHandler to the
 * QueryDistinctValue event of the item property whose Name equals ItemPropertyName. Renaming
 * ItemPropertyName moves the subscription from the old property to the new one. Setting
 * EventHandler, or attaching the behavior, subscribes to the current property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.DataGrid
{
  public class QueryDistinctValueMvvmBehavior : Behavior<DataGridCollectionViewSource>
  {
    public static readonly DependencyProperty ItemPropertyNameProperty = DependencyProperty.Register("ItemPropertyName", typeof(string), typeof(QueryDistinctValueMvvmBehavior), new PropertyMetadata(null, ItemPropertyNameChanged));

    public string ItemPropertyName
    {
      get => (string)GetValue(ItemPropertyNameProperty);
      set => SetValue(ItemPropertyNameProperty, value);
    }

    public static readonly DependencyProperty EventHandlerProperty = DependencyProperty.Register("EventHandler", typeof(EventHandler<QueryDistinctValueEventArgs>), typeof(QueryDistinctValueMvvmBehavior), new PropertyMetadata(EventHandlerChanged));

    public EventHandler<QueryDistinctValueEventArgs> EventHandler
    {
      get => (EventHandler<QueryDistinctValueEventArgs>)GetValue(EventHandlerProperty);
      set => SetValue(EventHandlerProperty, value);
    }

    protected override void OnAttached()
    {
      base.OnAttached();
      // Replays any ItemPropertyName and EventHandler values bound before attachment, since the
      // change callbacks returned early while AssociatedObject was null.
      UpdateItemProperty(ItemPropertyName);
    }
    private static void ItemPropertyNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      (dependencyObject as QueryDistinctValueMvvmBehavior)?.UpdateItemProperty(e.NewValue as string, e.OldValue as string);
    }
    /// <summary>
    /// Only the current name is passed, so oldName is null and no handler is removed; the new
    /// handler is simply added to the current property.
    /// </summary>
    private static void EventHandlerChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      (dependencyObject as QueryDistinctValueMvvmBehavior)?.UpdateItemProperty((dependencyObject as QueryDistinctValueMvvmBehavior).ItemPropertyName);
    }
    /// <summary>
    /// Properties are matched by exact, case-sensitive Name. A name with no match, or a null
    /// EventHandler, leaves that property untouched.
    /// </summary>
    private void UpdateItemProperty(string name, string oldName = null)
    {
      if (AssociatedObject == null)
        return;

      if (oldName != null)
      {
        var oldItem = AssociatedObject.ItemProperties.FirstOrDefault(p => p.Name == oldName);
        if (oldItem != null && EventHandler != null)
        {
          // Uses the handler currently bound, so removal works only if that same delegate was the
          // one added earlier.
          oldItem.QueryDistinctValue -= EventHandler;
        }
      }

      var item = AssociatedObject.ItemProperties.FirstOrDefault(p => p.Name == name);
      if (item != null && EventHandler != null)
        item.QueryDistinctValue += EventHandler;
    }
  }
}

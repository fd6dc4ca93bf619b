// Stands in for Xceed's WPF data grid (Xceed.Wpf.DataGrid), which no registry serves: an items control with a
// selected item that tells when its items source has changed.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(DataGridControl));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public event EventHandler ItemsSourceChangeCompleted;

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChangeCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}

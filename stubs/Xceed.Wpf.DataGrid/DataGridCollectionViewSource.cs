// Stands in for Xceed's DataGridCollectionViewSource: a collection view source whose item properties
// (the grid's columns' data) can be asked for the distinct values the auto-filter offers; its view is a DataGridCollectionView.
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionViewSource : CollectionViewSource
    {
        public DataGridCollectionViewSource()
        {
            CollectionViewType = typeof(DataGridCollectionView);
        }

        public Collection<DataGridItemProperty> ItemProperties { get; } = new Collection<DataGridItemProperty>();
    }
}

// Stands in for Xceed's DataGridCollectionView: the data grid's view of a list, which filters it.
using System.Collections;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IList list) : base(list)
        {
        }
    }
}

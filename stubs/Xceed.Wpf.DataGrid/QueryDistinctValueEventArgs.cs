// Stands in for Xceed's QueryDistinctValueEventArgs: an item's value, and the value to show it under in the auto-filter.
using System;

namespace Xceed.Wpf.DataGrid
{
    public class QueryDistinctValueEventArgs : EventArgs
    {
        public QueryDistinctValueEventArgs(object dataSourceValue)
        {
            DataSourceValue = dataSourceValue;
            DistinctValue = dataSourceValue;
        }

        public object DataSourceValue { get; }

        public object DistinctValue { get; set; }
    }
}

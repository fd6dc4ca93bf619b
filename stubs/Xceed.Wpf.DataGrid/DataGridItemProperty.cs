// Stands in for Xceed's DataGridItemProperty: a named property of the grid's items, which asks its handlers for the
// value to group an item under in the auto-filter.
using System;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridItemProperty
    {
        public DataGridItemProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event EventHandler<QueryDistinctValueEventArgs> QueryDistinctValue;

        /// <returns>The distinct value the handlers give for an item's value (the value itself when none does).</returns>
        public object GetDistinctValue(object dataSourceValue)
        {
            var args = new QueryDistinctValueEventArgs(dataSourceValue);
            QueryDistinctValue?.Invoke(this, args);
            return args.DistinctValue;
        }
    }
}

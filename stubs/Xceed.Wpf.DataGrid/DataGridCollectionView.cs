// Stands in for Xceed's DataGridCollectionView: the data grid's view of a list, which filters it, also by the
// auto-filter's chosen values of each item property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Xceed.Wpf.DataGrid
{
    public class DataGridCollectionView : ListCollectionView
    {
        private AutoFilterMode _autoFilterMode = AutoFilterMode.None;

        public DataGridCollectionView(IList list) : base(list)
        {
        }

        /// <summary>For each item property name, the values an item must have one of (an empty list filters nothing).</summary>
        public IDictionary<string, IList> AutoFilterValues { get; } = new Dictionary<string, IList>();

        /// <summary>How the auto-filter values combine; setting it applies them again.</summary>
        public AutoFilterMode AutoFilterMode
        {
            get => _autoFilterMode;
            set
            {
                _autoFilterMode = value;
                Refresh();
            }
        }

        public override bool PassesFilter(object item)
        {
            return base.PassesFilter(item) && PassesAutoFilter(item);
        }

        private bool PassesAutoFilter(object item)
        {
            var conditions = AutoFilterValues.Where(entry => entry.Value != null && entry.Value.Count > 0)
                .Select(entry => (Func<bool>)(() => entry.Value.Contains(item?.GetType().GetProperty(entry.Key)?.GetValue(item))))
                .ToList();
            if (_autoFilterMode == AutoFilterMode.None || conditions.Count == 0)
            {
                return true;
            }
            return _autoFilterMode == AutoFilterMode.And ? conditions.All(c => c()) : conditions.Any(c => c());
        }
    }
}

using System;
using System.Collections.Generic;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>Keeps the first item of each key, in order (net48's LINQ has no DistinctBy).</summary>
    public static class DistinctByExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seen.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static int RemoveWhere<T>(this ICollection<T> collection, Predicate<T> match)
        {
            var itemsToRemove = collection.Where(item => match(item)).ToList();
            foreach (var item in itemsToRemove)
            {
                collection.Remove(item);
            }

            return itemsToRemove.Count;
        }
    }
}

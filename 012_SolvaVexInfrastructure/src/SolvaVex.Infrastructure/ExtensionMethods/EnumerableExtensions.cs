using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(item => item != null);
        }

        /// <summary>The items of each sequence, one sequence after the other.</summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<IEnumerable<T>> sources)
        {
            return sources.SelectMany(source => source);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// Enumerates a sequence for its side effects
        /// </summary>
        public static void Consume<T>(this IEnumerable<T> source)
        {
            foreach (var _ in source)
            {
            }
        }

        /// <summary>
        /// The item, then what <paramref name="next"/> gives for it, and so on until that is null
        /// (an exception and its inner exceptions, a node and its ancestors).
        /// </summary>
        public static IEnumerable<T> Generate<T>(this T first, Func<T, T> next) where T : class
        {
            for (var item = first; item != null; item = next(item))
            {
                yield return item;
            }
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }

        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static IEnumerable<T> Enumerate<T>(this T item)
        {
            yield return item;
        }

        public static int FirstIndexWhere<T>(this IEnumerable<T> source, Func<T, int, bool> predicate)
        {
            var index = 0;
            foreach (var item in source)
            {
                if (predicate(item, index))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        public static IEnumerable<T> Append<T>(IEnumerable<T> source, T element)
        {
            foreach (var item in source)
            {
                yield return item;
            }

            yield return element;
        }

        /// <summary>
        /// Walks the graph reachable from <paramref name="root"/> (breadth first) and returns every node found,
        /// each once and without the root itself; cycles are followed only once.
        /// </summary>
        public static IEnumerable<T> Traverse<T>(this T root, Func<T, IEnumerable<T>> childrenSelector)
        {
            var visited = new HashSet<T> { root };
            var pending = new Queue<T>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                foreach (var child in childrenSelector(pending.Dequeue()))
                {
                    if (visited.Add(child))
                    {
                        yield return child;
                        pending.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>What <paramref name="other"/> adds to <paramref name="source"/> and what it no longer holds.</summary>
        public static (T[] Added, T[] Removed) Diff<T>(this IEnumerable<T> source, IEnumerable<T> other, IEqualityComparer<T> comparer)
        {
            var before = source.ToArray();
            var after = other.ToArray();
            return (after.Except(before, comparer).ToArray(), before.Except(after, comparer).ToArray());
        }
    }
}

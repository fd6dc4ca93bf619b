using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace P_F_A
{
    public static partial class EnumerableWrapperExtensions
    {
        /// <summary>The groups the wrapped GroupBy produces.</summary>
        public static class LookupWrapper<TKey, TElement>
        {
            /// <summary>
            /// One group: its key and its items, with their count (the debugger shows a group's Key and Count first,
            /// FluentExceptionHudController stars them by this type's name).
            /// </summary>
            public class Grouping : IGrouping<TKey, TElement>
            {
                private readonly IList<TElement> _elements;

                public Grouping(TKey key, IList<TElement> elements)
                {
                    Key = key;
                    _elements = elements;
                }

                public TKey Key { get; }

                public int Count => _elements.Count;

                public IEnumerator<TElement> GetEnumerator() => _elements.GetEnumerator();

                IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            }
        }
    }
}

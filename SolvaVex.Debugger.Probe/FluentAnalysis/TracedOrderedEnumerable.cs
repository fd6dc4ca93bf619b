using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace P_F_A
{
    /// <summary>
    /// An ordered operator's items counted as they are read, still ordered (a ThenBy after it orders them further; the
    /// ThenBy is traced on its own).
    /// </summary>
    internal sealed class TracedOrderedEnumerable<T> : IOrderedEnumerable<T>
    {
        private readonly IOrderedEnumerable<T> _ordered;
        private readonly int _operationIndex;

        public TracedOrderedEnumerable(IOrderedEnumerable<T> ordered, int operationIndex)
        {
            _ordered = ordered;
            _operationIndex = operationIndex;
        }

        public IOrderedEnumerable<T> CreateOrderedEnumerable<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer, bool descending)
        {
            return _ordered.CreateOrderedEnumerable(keySelector, comparer, descending);
        }

        public IEnumerator<T> GetEnumerator() => FlowTracer.TraceOperator(_ordered, _operationIndex, false).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

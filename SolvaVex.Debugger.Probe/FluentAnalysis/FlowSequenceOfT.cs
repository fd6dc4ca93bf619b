using System;
using System.Collections;
using System.Collections.Generic;

namespace P_F_A
{
    /// <summary>A wrapped lazy operator: enumerating it runs the operator and records its nodes.</summary>
    internal sealed class FlowSequence<T> : FlowSequence, IEnumerable<T>
    {
        private readonly Func<FlowSequence<T>, IEnumerable<T>> _producer;

        public FlowSequence(int operatorIndex, Func<FlowSequence<T>, IEnumerable<T>> producer) : base(operatorIndex)
        {
            _producer = producer;
        }

        public IEnumerator<T> GetEnumerator() => _producer(this).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

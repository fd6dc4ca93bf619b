// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// its ThreadSafeStore, a cache that creates each value once.
using System;
using System.Collections.Concurrent;

namespace Newtonsoft.Json.Utilities
{
    public class ThreadSafeStore<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> _concurrentStore = new ConcurrentDictionary<TKey, TValue>();
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            ValidationUtils.ArgumentNotNull(creator, nameof(creator));
            _creator = creator;
        }

        public TValue Get(TKey key)
        {
            return _concurrentStore.GetOrAdd(key, _creator);
        }
    }
}

using System.Collections.Concurrent;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>Keeps one copy of each string value read (values and names repeat many times in large object graphs).</summary>
    public class StringInternPool
    {
        private readonly ConcurrentDictionary<string, string> _pool = new ConcurrentDictionary<string, string>();

        public string Intern(string value)
        {
            return value == null ? null : _pool.GetOrAdd(value, value);
        }

        public void Clear()
        {
            _pool.Clear();
        }
    }
}

/*
 * Dictionary helpers that lock on the dictionary's SyncRoot, so a check-then-add or
 * check-then-remove runs as one step when several threads share the dictionary, plus a
 * null-or-empty array check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ilrun
{
	/// <summary>
	/// Delegate used for factory-based cache lookups.
	/// </summary>
    delegate V ValueCreateDelegate<K, V>(K key);

	static class Util
	{
        internal static V LookupAndAdd<K, V>(Dictionary<K, V> dict, K key, ValueCreateDelegate<K, V> vcd = null)
        {
            V val;

            lock (((ICollection)dict).SyncRoot)
            {
                if (!dict.TryGetValue(key, out val))
                {
                    // With no factory delegate, val stays default(V), and that default is stored
                    // under the key and returned.
                    if (vcd != null)
                        val = vcd(key);
                    dict.Add(key, val);
                }
            }

            return val;
        }

        internal static V Remove<K, V>(Dictionary<K, V> dict, K key)
        {
            V val;

            lock (((ICollection)dict).SyncRoot)
            {
                if (dict.TryGetValue(key, out val))
                {
                    dict.Remove(key);
                }
            }

            // If the key was absent, this is default(V), e.g. null for reference values, which
            // callers can test for.
            return val;
        }

		internal static bool IsNullOrEmpty(Array arr)
		{
			return ((arr == null) ||
					(arr.Length == 0));
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Infrastructure.DataValues
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Gets the value matching the target key, or adds (and returns) the result of the value factory
        /// </summary>
        public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> creator)
        {
            if (!dictionary.TryGetValue(key, out var val))
            {
                // The creator runs only on a miss. Its result is stored even when it is null.
                val = creator(key);
                dictionary[key] = val;
            }
            return val;
        }

        /// <summary>
        /// Gets the value matching the target key, or returns the fallback value
        /// </summary>
        public static TValue GetValueOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue fallback)
        {
            if (dictionary.TryGetValue(key, out var val))
            {
                return val;
            }
            return fallback;
        }
        
        /// <summary>
        /// Get a merged dictionary of all the passed in dictionaries
        /// </summary>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(params Dictionary<TKey, TValue>[] dictionaries)
        {
            // The result uses the default key comparer, not the comparers of the inputs.
            var returnValue = new Dictionary<TKey, TValue>();
            foreach (var dictionary in dictionaries)
            {
                foreach (var kvp in dictionary)
                {
                    // Later dictionaries overwrite earlier ones on duplicate keys. For example,
                    // {a:1} then {a:2} gives {a:2}.
                    returnValue[kvp.Key] = kvp.Value;
                }
            }
            return returnValue;
        }
        
        /// <summary>
        /// Get a merged dictionary of the owner dictionary and the other dictionary
        /// </summary>
        public static Dictionary<TKey, TValue> Merge<TKey, TValue>(this Dictionary<TKey, TValue> self, Dictionary<TKey, TValue> other)
        {
            // Here other is applied after self, so other's values win on duplicate keys.
            return Merge(new[] { self, other });
        }

        /// <summary>
        /// Converts a non-generic dictionary to a generic one using the casts to convert the keys and values
        /// </summary>
        public static Dictionary<TKey, TValue> ToGenericDictionary<TKey,TValue>(this IDictionary dict)
        {
            // Throws InvalidCastException when a key or value is not of the requested type.
            return dict.Cast<DictionaryEntry>().ToDictionary(de => (TKey)de.Key, de => (TValue)de.Value);
        }
        
        /// <summary>
        /// Provide a way of comparing dictionaries (by exact equality of each pair)
        /// </summary>
        public static bool DictionaryEquals<K, V>(IDictionary<K, V> d1, IDictionary<K, V> d2)
        {
            // Covers the same instance, and also both null.
            if (d1 == d2)
                return true;
            if (d1 == null || d2 == null)
                return false;
            // Comparing counts first lets the loop check only one direction.
            if (d1.Count != d2.Count)
                return false;
            foreach (var firstKvp in d1)
            {
                if (!d2.ContainsKey(firstKvp.Key))
                    return false;
                // Values are compared with object.Equals. Reference types without an Equals
                // override therefore match only when they are the same instance.
                if (!Equals(d2[firstKvp.Key], firstKvp.Value))
                    return false;
            }
            return true;
        }
    }

}

using System;
using System.Collections.Generic;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>Turns values that may be null or missing into <see cref="Option{T}"/>s.</summary>
    public static class OptionExtensions
    {
        public static Option<T> ToOption<T>(this T value)
        {
            return new Option<T>(value);
        }

        /// <summary>Maps the value when it is not null; null gives no value.</summary>
        public static Option<TResult> MapFromValue<T, TResult>(this T value, Func<T, TResult> map) where T : class
        {
            return value.ToOption().Map(map);
        }

        public static Option<TValue> GetIfAny<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? new Option<TValue>(value) : Option<TValue>.None;
        }
    }
}

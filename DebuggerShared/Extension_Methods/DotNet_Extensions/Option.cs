using System;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>A value that may be absent (null is absent too).</summary>
    public struct Option<T>
    {
        private readonly T _value;

        public Option(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public static Option<T> None => default(Option<T>);

        public bool HasValue { get; }

        public Option<TResult> Map<TResult>(Func<T, TResult> map)
        {
            return HasValue ? new Option<TResult>(map(_value)) : Option<TResult>.None;
        }

        public T ValueOrDefault(T defaultValue = default(T))
        {
            return HasValue ? _value : defaultValue;
        }

        public T ValueOrDefault(Func<T> defaultValue)
        {
            return HasValue ? _value : defaultValue();
        }
    }
}

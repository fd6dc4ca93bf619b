using System;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>
    /// Matching a value against cases in turn: <c>value.Match().For&lt;TResult&gt;().Case(pattern, handler)…ValueOrDefault(…)</c>.
    /// The first case that matches gives the result; a later one is not tried.
    /// </summary>
    public static class MatchExtensions
    {
        public static Subject<T> Match<T>(this T value)
        {
            return new Subject<T>(value);
        }

        public class Subject<T>
        {
            private readonly T _value;

            public Subject(T value)
            {
                _value = value;
            }

            public Matcher<T, TResult> For<TResult>()
            {
                return new Matcher<T, TResult>(_value);
            }
        }

        public class Matcher<T, TResult>
        {
            private readonly T _value;
            private Option<TResult> _result;
            private bool _matched;

            public Matcher(T value)
            {
                _value = value;
            }

            public Matcher<T, TResult> Case<TCase>(IMatchPattern<TCase> pattern, Func<TCase, TResult> handler)
            {
                return Case(pattern).Then(handler);
            }

            public PendingCase<TCase> Case<TCase>(IMatchPattern<TCase> pattern)
            {
                var matches = false;
                var matched = default(TCase);
                if (!_matched && _value != null)
                {
                    matches = pattern.TryMatch(_value, out matched);
                }

                return new PendingCase<TCase>(this, matches, matched);
            }

            public Matcher<T, TResult> Default(Func<T, TResult> handler)
            {
                if (!_matched)
                {
                    SetResult(handler(_value));
                }

                return this;
            }

            public TResult ValueOrDefault(TResult defaultValue = default(TResult))
            {
                return _matched ? _result.ValueOrDefault(defaultValue) : defaultValue;
            }

            public TResult ValueOrDefault(Func<TResult> defaultValue)
            {
                return _matched ? _result.ValueOrDefault(defaultValue) : defaultValue();
            }

            private void SetResult(TResult result)
            {
                _matched = true;
                _result = new Option<TResult>(result);
            }

            public class PendingCase<TCase>
            {
                private readonly Matcher<T, TResult> _matcher;
                private readonly bool _matches;
                private readonly TCase _matched;

                public PendingCase(Matcher<T, TResult> matcher, bool matches, TCase matched)
                {
                    _matcher = matcher;
                    _matches = matches;
                    _matched = matched;
                }

                public Matcher<T, TResult> Then(Func<TCase, TResult> handler)
                {
                    if (_matches)
                    {
                        _matcher.SetResult(handler(_matched));
                    }

                    return _matcher;
                }

                public Matcher<T, TResult> Then(TResult result)
                {
                    return Then(_ => result);
                }
            }
        }
    }
}

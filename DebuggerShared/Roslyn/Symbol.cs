using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    /// <summary>Symbol cases for <see cref="MatchExtensions"/>: <c>Is&lt;IMethodSymbol&gt;(ms =&gt; …).Or&lt;IPropertySymbol&gt;(…)</c>.</summary>
    public static class Symbol
    {
        public static SymbolPattern<T> Is<T>(Func<T, bool> predicate = null) where T : class, ISymbol
        {
            return new SymbolPattern<T>(new Func<object, bool>[] { o => o is T t && (predicate == null || predicate(t)) });
        }

        public class SymbolPattern<T> : IMatchPattern<T> where T : class, ISymbol
        {
            private readonly IReadOnlyList<Func<object, bool>> _alternatives;

            public SymbolPattern(IReadOnlyList<Func<object, bool>> alternatives)
            {
                _alternatives = alternatives;
            }

            /// <summary>Matches this case or a symbol of kind <typeparamref name="TOther"/>; it matches as an <see cref="ISymbol"/>.</summary>
            public SymbolPattern<ISymbol> Or<TOther>(Func<TOther, bool> predicate = null) where TOther : class, ISymbol
            {
                return new SymbolPattern<ISymbol>(_alternatives.Concat(Is(predicate)._alternatives).ToList());
            }

            public bool TryMatch(object value, out T matched)
            {
                matched = value as T;
                var candidate = value;
                return matched != null && _alternatives.Any(matches => matches(candidate));
            }
        }
    }
}

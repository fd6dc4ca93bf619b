using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// Symbol cases for <see cref="MatchExtensions"/>: <c>Is&lt;IMethodSymbol&gt;(ms =&gt; …).Or&lt;IPropertySymbol&gt;(…)</c>,
    /// and the symbol relations the editors' completion filters with.
    /// </summary>
    public static class Symbol
    {
        /// <summary>Whether <paramref name="ns"/> is <paramref name="other"/> or a namespace nested in it.</summary>
        public static bool IsDescendantOrSame(this INamespaceSymbol ns, INamespaceSymbol other)
        {
            for (var current = ns; current != null; current = current.ContainingNamespace)
            {
                if (IsSameNamespace(current, other))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>Whether the two namespaces are different namespaces in the same containing namespace.</summary>
        public static bool IsSiblingOf(this INamespaceSymbol ns, INamespaceSymbol other)
        {
            return !IsSameNamespace(ns, other) && ns.ContainingNamespace != null && other.ContainingNamespace != null &&
                   IsSameNamespace(ns.ContainingNamespace, other.ContainingNamespace);
        }

        // A namespace of source and the same namespace of a referenced assembly are different symbols: compare their full names.
        private static bool IsSameNamespace(INamespaceSymbol ns, INamespaceSymbol other)
        {
            return ns.IsGlobalNamespace ? other.IsGlobalNamespace : !other.IsGlobalNamespace && ns.ToDisplayString() == other.ToDisplayString();
        }

        /// <summary>
        /// Whether <paramref name="extensionMethod"/> may extend a receiver of <paramref name="type"/>: its first parameter is a
        /// type parameter, <c>object</c>, or a type (or generic type definition) that <paramref name="type"/> is, derives from
        /// or implements. <see cref="IMethodSymbol.ReduceExtensionMethod"/> then checks the candidate exactly.
        /// </summary>
        public static bool IsExtensionMethodCandidateFor(this IMethodSymbol extensionMethod, ITypeSymbol type)
        {
            var receiverType = extensionMethod.Parameters.FirstOrDefault()?.Type;
            if (receiverType == null)
            {
                return false;
            }

            if (receiverType.TypeKind == TypeKind.TypeParameter || receiverType.SpecialType == SpecialType.System_Object)
            {
                return true;
            }

            var receiverDefinition = receiverType.OriginalDefinition;
            var typeAndBaseTypes = new List<ITypeSymbol>();
            for (var current = type; current != null; current = current.BaseType)
            {
                typeAndBaseTypes.Add(current);
            }

            return typeAndBaseTypes.Concat(type.AllInterfaces).Any(t => t.OriginalDefinition.Equals(receiverDefinition));
        }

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

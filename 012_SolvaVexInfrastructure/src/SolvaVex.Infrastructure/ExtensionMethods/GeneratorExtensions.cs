using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class GeneratorExtensions
    {
        /// <summary>The item, then <paramref name="next"/> of it, and so on until <paramref name="next"/> gives null (a parent chain, inner exceptions).</summary>
        public static IEnumerable<T> Generate<T>(this T start, Func<T, T> next) where T : class
        {
            for (var item = start; item != null; item = next(item))
            {
                yield return item;
            }
        }
    }
}

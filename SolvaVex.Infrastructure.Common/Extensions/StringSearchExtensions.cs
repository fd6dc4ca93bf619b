using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringSearchExtensions
    {
        /// <summary>Every index at which <paramref name="value"/> starts in the text, in order.</summary>
        public static IEnumerable<int> IndicesOf(this string text, string value, bool ignoreCase = false)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            for (var index = text.IndexOf(value, comparison); index >= 0;
                 index = text.IndexOf(value, index + Math.Max(value.Length, 1), comparison))
            {
                yield return index;
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class StringSearchExtensions
    {
        /// <summary>Every index at which <paramref name="value"/> starts in the text, in order.</summary>
        public static IEnumerable<int> IndicesOf(this string text, string value)
        {
            for (var index = text.IndexOf(value, StringComparison.Ordinal); index >= 0;
                 index = text.IndexOf(value, index + Math.Max(value.Length, 1), StringComparison.Ordinal))
            {
                yield return index;
            }
        }
    }
}

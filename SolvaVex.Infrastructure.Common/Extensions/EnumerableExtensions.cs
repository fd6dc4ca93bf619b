using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>The items' texts joined by <paramref name="delimiter"/>.</summary>
        public static string ToDelimitedString<T>(this IEnumerable<T> source, string delimiter)
        {
            return string.Join(delimiter, source);
        }
    }
}

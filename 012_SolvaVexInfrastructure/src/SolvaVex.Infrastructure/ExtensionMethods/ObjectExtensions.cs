using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Infrastructure.ExtensionMethods
{
    public static class ObjectExtensions
    {
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        public static bool In<T>(this T value, IEnumerable<T> values)
        {
            return values.Contains(value);
        }
    }
}

using System.Collections.Generic;
using System.Text;

namespace Ilrun
{
    /// <summary>
    /// Reuses StringBuilders for the names the interpreter formats often: Get one, and Release it when done.
    /// </summary>
    internal static class StringBuilderPool
    {
        private const int MaxPooled = 8;
        private const int MaxCapacity = 1024;

        [System.ThreadStatic]
        private static Stack<StringBuilder> s_pool;

        public static StringBuilder Get()
        {
            if (s_pool != null && s_pool.Count > 0)
            {
                return s_pool.Pop();
            }
            return new StringBuilder();
        }

        /// <summary>Returns the builder to the pool (cleared) and clears the caller's reference to it.</summary>
        public static void Release(ref StringBuilder builder)
        {
            if (builder != null && builder.Capacity <= MaxCapacity)
            {
                if (s_pool == null)
                {
                    s_pool = new Stack<StringBuilder>();
                }
                if (s_pool.Count < MaxPooled)
                {
                    builder.Clear();
                    s_pool.Push(builder);
                }
            }
            builder = null;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // Keeps the saved custom expressions and finds those that apply to a type (its own and its base types').
    public static class CustomExpressionFinder
    {
        private static readonly List<CustomExpressionObjectPath> SavedExpressions = new List<CustomExpressionObjectPath>();

        public static IEnumerable<CustomExpressionObjectPath> GetCustomExpressions(ITypeSymbol type)
        {
            lock (SavedExpressions)
            {
                return SavedExpressions.Where(e => e.AppliesTo(type)).ToList();
            }
        }

        internal static void Add(CustomExpressionObjectPath expression)
        {
            lock (SavedExpressions)
            {
                if (!SavedExpressions.Contains(expression))
                    SavedExpressions.Add(expression);
            }
        }

        internal static void Remove(CustomExpressionObjectPath expression)
        {
            lock (SavedExpressions)
            {
                SavedExpressions.Remove(expression);
            }
        }
    }
}

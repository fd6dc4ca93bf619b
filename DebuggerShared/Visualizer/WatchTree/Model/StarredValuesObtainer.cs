using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // A starred member of a type is shown in the value cell of every value of that type (and of derived types) instead
    // of the value's own text: "Name = "Bob", Age = 42". Keeps the starred paths and builds what a value cell shows.
    public static class StarredValuesObtainer
    {
        private static readonly List<ObjectPath> StarredPaths = new List<ObjectPath>();

        public static void SetStarred(ObjectPath path, bool isStarred)
        {
            lock (StarredPaths)
            {
                StarredPaths.Remove(path);
                if (isStarred)
                    StarredPaths.Add(path);
            }
        }

        public static IList<ObjectPath> GetStarredPaths(ITypeSymbol type)
        {
            lock (StarredPaths)
            {
                return StarredPaths.Where(p => p.AppliesTo(type)).ToList();
            }
        }

        /// <summary>What the value cell of <paramref name="value"/> shows: its starred members (where stars are shown and the
        /// value's members were read, or it was expanded once), the member to emphasize, or else the value itself.</summary>
        public static NameValuePair[] GetValuesToPresent(IDataValue value, bool showStarredValues, string columnName,
            bool rootExpressionHasSideEffects, string memberToEmphasize, bool isExpandedOnce)
        {
            var self = new[] { new NameValuePair(columnName, value, null, false) };
            if (value == null || value is BlankDataValue || value.IsNull || value.RepresentsType)
                return self;

            bool membersAvailable = value.DataMembers.Count != 0 || !value.HasLazyLoadMembers || isExpandedOnce;
            if (!membersAvailable)
                return self;

            var pairs = new List<NameValuePair>();
            if (showStarredValues)
            {
                foreach (ObjectPath path in GetStarredPaths(value.GetDeterminingType()))
                {
                    pairs.Add(new NameValuePair(path.DisplayName, path.EvaluateFor(value, rootExpressionHasSideEffects), path, true));
                }
            }

            if (memberToEmphasize != null && pairs.All(p => p.Name != memberToEmphasize))
            {
                IDataValue member = value.DataMembers.FirstOrDefault(m => m.DisplayName == memberToEmphasize);
                if (member != null)
                    pairs.Insert(0, new NameValuePair(memberToEmphasize, member, null, false));
            }

            return pairs.Count == 0 ? self : pairs.ToArray();
        }

        /// <summary>The value cell's text: the value's own text, or "Name = text" for each starred member, comma separated.</summary>
        public static string CreateConcatenatedObjectText(NameValuePair[] valuesToPresent)
        {
            if (valuesToPresent.Length == 1 && !valuesToPresent[0].IsStarred && valuesToPresent[0].Path == null)
                return valuesToPresent[0].VariableShown.PrettyPrint(false);

            return string.Join(", ", valuesToPresent.Select(p => p.Name + " = " + p.VariableShown.PrettyPrint(true)));
        }
    }
}

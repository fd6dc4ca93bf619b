using System.Collections.Generic;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>What one iteration of a predicted loop did: the values given to each node, and the branch each if took.</summary>
    public class PredictIteration
    {
        public Dictionary<int, List<object>> Values { get; } = new Dictionary<int, List<object>>();

        public Dictionary<int, List<bool>> Branches { get; } = new Dictionary<int, List<bool>>();

        internal static void Add<T>(Dictionary<int, List<T>> records, int nodeId, T value)
        {
            List<T> list;
            if (!records.TryGetValue(nodeId, out list))
            {
                list = new List<T>();
                records.Add(nodeId, list);
            }
            list.Add(value);
        }
    }
}

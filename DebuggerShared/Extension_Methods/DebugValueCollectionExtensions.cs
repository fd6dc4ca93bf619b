using System.Linq;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Extension_Methods
{
    /// <summary>How the debugger shows a collection: its "Results View", its type proxy, its indexed items.</summary>
    public static class DebugValueCollectionExtensions
    {
        /// <summary>The "Results View" node the debugger gives an enumerable (its items, enumerated), or null.</summary>
        public static DebugValue GetResultsViewNode(this DebugValue value)
        {
            return value.HasDataMembers ? value.DataMembers.FirstOrDefault(m => m.DisplayName == "Results View") as DebugValue : null;
        }

        /// <summary>Whether the debugger shows the value through a type proxy (DebuggerTypeProxy): it then has a "Raw View" node.</summary>
        public static bool CheckIsUsingTypeProxy(this DebugValue value)
        {
            return value.HasDataMembers && value.DataMembers.Any(m => m.DisplayName == "Raw View");
        }

        /// <summary>The index of the last indexed item (<c>[n]</c>) the debugger shows of the value, or null where it shows none.</summary>
        public static uint? GetIndexOfOfLastIndexMember(this DebugValue value)
        {
            if (!value.HasDataMembers)
            {
                return null;
            }
            uint index = 0;
            IDataValue last = value.DataMembers.LastOrDefault(m => m.DisplayName.StartsWith("[") && m.DisplayName.EndsWith("]")
                                                                 && uint.TryParse(m.DisplayName.Substring(1, m.DisplayName.Length - 2), out index));
            return last == null ? (uint?)null : index;
        }
    }
}

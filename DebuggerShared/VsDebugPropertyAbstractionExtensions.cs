using System.Collections.Generic;
using System.Linq;

namespace DebuggerShared
{
    /// <summary>Reading a debugger property's members now or as they are enumerated (as <c>SearchOrchestrator</c> calls it).</summary>
    public static class VsDebugPropertyAbstractionExtensions
    {
        /// <summary>The property's members: read from the debugger as they are enumerated when <paramref name="lazy"/>,
        /// else read now.</summary>
        public static IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection(this IVsDebugPropertyAbstraction property, bool lazy)
        {
            IEnumerable<IVsDebugPropertyAbstraction> members = property.GetDataMembersCollection();
            return lazy ? members : members.ToArray();
        }

        /// <summary>Every member, read now.</summary>
        public static IVsDebugPropertyAbstraction[] LoadAllMembers(this IEnumerable<IVsDebugPropertyAbstraction> members)
        {
            return members as IVsDebugPropertyAbstraction[] ?? members.ToArray();
        }
    }
}

using System.Collections.Generic;
using DebuggerShared;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// A member of a value's object graph as the shim serialized it in the debugged program and
    /// JsonDebugPropertyConverter read it back: the debugger's view of the value without the debugger.
    /// </summary>
    public class JsonDebugProperty : IVsDebugPropertyAbstraction
    {
        private readonly List<JsonDebugProperty> _dataMembers = new List<JsonDebugProperty>();

        public JsonDebugProperty(string displayName, string value, string type, string internalName, string location)
        {
            DisplayName = displayName;
            Value = value;
            Type = type;
            InternalName = internalName;
            Location = location;
        }

        public string DisplayName { get; }

        public string Value { get; set; }

        public string Type { get; set; }

        /// <summary>The expression that evaluates to the member in the debugged program.</summary>
        public string InternalName { get; }

        public string FullName => InternalName;

        /// <summary>The member's place in the graph: the indexes of the members leading to it, comma separated.</summary>
        public string Location { get; }

        /// <summary>The serialized graph ended above this member, which has members of its own.</summary>
        public bool HasLazyLoadMembers { get; set; }

        public bool IsExpandable => _dataMembers.Count > 0 || HasLazyLoadMembers;

        public void AddDataMember(JsonDebugProperty member)
        {
            _dataMembers.Add(member);
        }

        public IEnumerable<IVsDebugPropertyAbstraction> GetDataMembersCollection()
        {
            return _dataMembers;
        }

        public override string ToString() => $"{DisplayName} = {Value} ({Type})";
    }
}

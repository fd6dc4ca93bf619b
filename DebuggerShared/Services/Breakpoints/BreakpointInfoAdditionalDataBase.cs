using System.Runtime.Serialization;
using DebuggerShared.UI;

namespace DebuggerShared.Services
{
    /// <summary>SolvaVex's own state of a breakpoint, kept as JSON in the debugger breakpoint's tag.</summary>
    [DataContract]
    public abstract class BreakpointInfoAdditionalDataBase
    {
        [DataMember]
        public BreakpointInfoKind BreakpointKind { get; set; }

        [DataMember]
        public bool IsConditionEnabled { get; set; } = true;

        [DataMember]
        public string UserDefinedCondition { get; set; }

        [DataMember]
        public bool RemoveOnEnterDesignMode { get; set; }

        internal object CloneData() => MemberwiseClone();
    }
}

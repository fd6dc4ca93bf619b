using System.Runtime.Serialization;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;

namespace DebuggerShared.Services
{
    /// <summary>The state of a "when set" breakpoint on a property: the property, and the object it is limited to.</summary>
    [DataContract]
    public class SetterBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
    {
        public SetterBreakpointAdditionalData()
        {
            BreakpointKind = BreakpointInfoKind.Setter;
        }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string FullyQualifiedClassName { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public bool CanHaveObjectId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public BreakpointTargetType BreakpointTargetType { get; set; }
    }
}

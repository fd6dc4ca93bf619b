/*
 * Data holder for a setter breakpoint: the class and property, whether an object ID can be used
 * and its value, plus the target type the breakpoint applies to.
 */
using System.Runtime.Serialization;
using DebuggerShared.UI.AddSetterBreakpoints;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class SetterBreakpointData
    {
        [DataMember]
        public string ClassName { get; set; }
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

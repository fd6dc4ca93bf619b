/*
 * Data holder for a setter breakpoint target: class and property names, whether an object ID
 * applies, and the object ID itself.
 */
using System.Runtime.Serialization;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class SetterBreakpointDetails
    {
        [DataMember]
        public string ClassName { get; set; }
        [DataMember]
        public string PropertyName { get; set; }
        [DataMember]
        public bool CanHaveObjectId { get; set; }
        [DataMember]
        public string ObjectId { get; set; }
    }
}

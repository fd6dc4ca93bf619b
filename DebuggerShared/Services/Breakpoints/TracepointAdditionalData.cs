using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    /// <summary>The state of a tracepoint. A tracepoint on a property's setter fills the setter members as well;
    /// the revision number names the tracepoint in the messages it writes.</summary>
    [DataContract]
    public class TracepointAdditionalData : SetterBreakpointAdditionalData
    {
        public TracepointAdditionalData()
        {
            BreakpointKind = UI.BreakpointInfoKind.None;
        }

        [DataMember]
        public int RevisionNumber { get; set; }

        public static bool IsSameRevisionNumber(BreakpointInfoBase first, BreakpointInfoBase second)
        {
            return first?.AdditionalData is TracepointAdditionalData firstData &&
                   second?.AdditionalData is TracepointAdditionalData secondData &&
                   firstData.RevisionNumber == secondData.RevisionNumber;
        }
    }
}

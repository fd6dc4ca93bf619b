/*
 * Extra breakpoint data that marks a breakpoint as conditional by setting its kind in the
 * constructor; it adds no fields.
 */
using System.Runtime.Serialization;
using DebuggerShared.Services;
using DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [DataContract]
    public class ConditionalBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
    {
        public ConditionalBreakpointAdditionalData()
        {
            BreakpointKind = BreakpointInfoKind.Conditional;
        }
    }
}

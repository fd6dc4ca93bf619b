/*
 * Data-contract subclass of the breakpoint additional data that adds no members.
 */
using System.Runtime.Serialization;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [DataContract]
    public class SkipToIterationBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
    { }
}

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A reference the debugger holds through a GC handle of the debuggee.</summary>
    interface ICorHandleValue : ICorReferenceValue
    {
        CorDebugHandleType HandleType { get; }
    }
}

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A reference of the debuggee (a variable or field of a reference type).</summary>
    interface ICorReferenceValue : ICorValue
    {
        HResult TryDereference(out ICorValue value);
    }
}

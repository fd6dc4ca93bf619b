using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A reference that could not be followed, with the HRESULT the dereference gave.</summary>
    class InvalidDereferenceException : CorDebugFailureException
    {
        internal InvalidDereferenceException(HResult hr) : base(hr) { }
    }
}

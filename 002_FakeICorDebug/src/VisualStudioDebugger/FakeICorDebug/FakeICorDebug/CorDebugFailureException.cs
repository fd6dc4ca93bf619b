using System;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A debuggee operation that failed with an HRESULT (handed to the debugger as that HRESULT).</summary>
    class CorDebugFailureException : Exception
    {
        internal CorDebugFailureException(HResult hr)
            : base("The debugger operation failed with HRESULT 0x" + ((int)hr).ToString("X8"))
        {
            base.HResult = (int)hr;
        }

        public new HResult HResult
        {
            get { return (HResult)base.HResult; }
        }
    }
}

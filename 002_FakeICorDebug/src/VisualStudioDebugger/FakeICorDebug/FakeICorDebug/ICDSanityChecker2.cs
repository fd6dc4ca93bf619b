using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>Checks that what the debugger hands back to the fake values is one of the fake ICorDebug objects.</summary>
    static class ICDSanityChecker2
    {
        internal static void AssertFakeICD(object value)
        {
            if (!(value is FakeValueBase || value is FakeClass || value is FakeType))
                throw new InvalidOperationException("Expected a fake ICorDebug object, got " + (value == null ? "null" : value.GetType().FullName));
        }
    }
}

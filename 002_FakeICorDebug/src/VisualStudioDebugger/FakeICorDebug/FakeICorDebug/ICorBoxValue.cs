namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A boxed value of the debuggee.</summary>
    interface ICorBoxValue : ICorValue
    {
        /// <summary>The value in the box.</summary>
        ICorValue GetObject();
    }
}

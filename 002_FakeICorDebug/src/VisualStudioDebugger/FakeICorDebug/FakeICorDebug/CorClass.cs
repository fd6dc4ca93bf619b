namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A class of the debuggee (its fields are read through it).</summary>
    class CorClass
    {
        internal CorClass(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            LmrType = type;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType { get; private set; }
    }
}

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A type of the interpreter's metadata, as an ICorDebugType.</summary>
    class FakeType : ICorDebugType
    {
        internal FakeType(Microsoft.VisualStudio.Debugger.Metadata.Type type, FakeProcess process)
        {
            Type = type;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type Type { get; private set; }
    }
}

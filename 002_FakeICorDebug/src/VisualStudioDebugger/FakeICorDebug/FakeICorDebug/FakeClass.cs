namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A class of the interpreter's metadata, as an ICorDebugClass (fields are asked for through it).</summary>
    class FakeClass : ICorDebugClass
    {
        internal FakeClass(Microsoft.VisualStudio.Debugger.Metadata.Type type, FakeProcess process)
        {
            TypeX = type;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type TypeX { get; private set; }
    }
}

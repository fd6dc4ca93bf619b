namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>The process the fake values belong to: the interpreter's context and the factory of fake values.</summary>
    class FakeProcess : ICorDebugProcess
    {
        internal FakeProcess(GlobalContext globalContext)
        {
            GlobalContext = globalContext;
            FakeValueFactory = new FakeValueFactory(this);
        }

        internal GlobalContext GlobalContext { get; private set; }

        internal FakeValueFactory FakeValueFactory { get; private set; }
    }
}

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>An object or struct of the debuggee, whose fields can be read.</summary>
    interface ICorObjectValue
    {
        ICorValue GetFieldValue(CorClass corClass, int fieldToken);
    }
}

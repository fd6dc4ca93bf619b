namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>An array of the debuggee.</summary>
    interface ICorArrayValue
    {
        int Count { get; }
        int Rank { get; }
        bool HasBaseIndicies { get; }
        int[] BaseIndicies { get; }
        void GetDimensions(uint cdim, uint[] dims);
        ICorValue GetElement(int[] indices);
        ICorValue GetElementAtPosition(int position);
    }
}

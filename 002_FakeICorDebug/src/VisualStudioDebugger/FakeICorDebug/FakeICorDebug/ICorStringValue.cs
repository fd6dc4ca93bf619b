namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>A string of the debuggee.</summary>
    interface ICorStringValue
    {
        int Length { get; }
        /// <summary>Copies up to <paramref name="cchString"/> characters into <paramref name="str"/>; gives the length.</summary>
        void GetString(uint cchString, out uint pcchString, char[] str);
    }
}

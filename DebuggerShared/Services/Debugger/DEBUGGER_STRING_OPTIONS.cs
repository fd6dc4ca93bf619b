namespace DebuggerShared.Services.Debugger
{
    /// <summary>The debugger's text options SolvaVex reads and sets, named as Visual Studio's internal debugger names them.</summary>
    public enum DEBUGGER_STRING_OPTIONS
    {
        /// <summary>The modules whose symbols the debugger does not load when an exception passes through them.</summary>
        DSO_EXCEPTION_SYMBOL_LOADING_EXCLUDED_MODULES
    }
}

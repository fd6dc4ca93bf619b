namespace DebuggerShared.Services.Debugger
{
    /// <summary>The debugger options SolvaVex reads and sets, named as Visual Studio's internal debugger names them.</summary>
    public enum DEBUGGER_OPTIONS
    {
        /// <summary>"Just My Code": 1 when on.</summary>
        DEBUGGER_OPTION_JMC,

        /// <summary>"Show External Code" in the call stack: 1 when on.</summary>
        SHOW_EXTERNAL_CODE_BUTTON
    }
}

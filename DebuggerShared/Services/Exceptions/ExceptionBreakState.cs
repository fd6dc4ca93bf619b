namespace DebuggerShared.Services.Exceptions
{
    /// <summary>Whether the debugger breaks when CLR exceptions are thrown: for all of them, none, or some.</summary>
    public enum ExceptionBreakState
    {
        AllDisabled,
        SomeEnabled,
        AllEnabled
    }
}

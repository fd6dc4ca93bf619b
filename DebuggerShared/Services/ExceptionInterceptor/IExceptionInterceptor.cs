using DebuggerShared.Services.Exceptions;

namespace DebuggerShared.Services.ExceptionInterceptor
{
    /// <summary>Tells which exception the debugged process is stopped on.</summary>
    public interface IExceptionInterceptor
    {
        /// <summary>The exception thrown where the debugger stopped (the debugger's <c>$exception</c>), or null.</summary>
        ISolvaVexExceptionDetails GetCurrentException();
    }
}

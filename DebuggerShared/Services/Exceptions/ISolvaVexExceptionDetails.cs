using System.Collections.Generic;
using DebuggerShared.Visualizer.Exceptions;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// An exception of the debugged process: its value, names, message, the frames of its stack trace, and the
    /// exception it wraps (null for the innermost one).
    /// </summary>
    public interface ISolvaVexExceptionDetails
    {
        IDataValue ExceptionValue { get; }

        string ExceptionFullName { get; }

        string ExceptionShortName { get; }

        string ExceptionMessage { get; }

        IReadOnlyList<StackTraceElement> CallStack { get; }

        ISolvaVexExceptionDetails InnerException { get; }
    }
}

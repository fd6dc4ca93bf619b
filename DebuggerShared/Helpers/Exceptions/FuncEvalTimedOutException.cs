using System;

namespace DebuggerShared.Helpers.Exceptions
{
    /// <summary>A function evaluation in the debugged process timed out; the debugger refuses further evaluations until the next step.</summary>
    public class FuncEvalTimedOutException : Exception
    {
        public FuncEvalTimedOutException(string message) : base(message)
        {
        }
    }
}

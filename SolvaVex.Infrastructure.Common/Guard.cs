using System.Diagnostics;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>Checks of what the code takes for granted: a broken one is reported (the debugger stops on it in a debug build) and the code goes on.</summary>
    public static class Guard
    {
        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
            {
                string text = "Assertion failed" + (message == null ? string.Empty : ": " + message);
                Trace.TraceError(text);
                Debug.Fail(text);
            }
        }

        /// <summary>Notes a state that is allowed but unexpected.</summary>
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}

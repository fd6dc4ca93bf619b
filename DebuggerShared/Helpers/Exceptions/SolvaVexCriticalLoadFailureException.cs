using System;

namespace DebuggerShared.Helpers.Exceptions
{
    /// <summary>SolvaVex could not set up a service it cannot work without.</summary>
    public class SolvaVexCriticalLoadFailureException : Exception
    {
        public SolvaVexCriticalLoadFailureException(Exception innerException)
            : base("SolvaVex failed to load: " + innerException.Message, innerException)
        {
        }
    }
}

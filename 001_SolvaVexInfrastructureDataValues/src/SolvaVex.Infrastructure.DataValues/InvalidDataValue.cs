/*
 * Blank data value standing for a failed evaluation: it keeps the error message, returned by
 * ToString, together with flags for timeout, needing all threads to run, a thrown exception or
 * cancellation, plus an optional stack trace and the display and internal names given by the
 * caller.
 */
namespace SolvaVex.Infrastructure.DataValues
{
    public class InvalidDataValue : BlankDataValue
    {
        private readonly string _errorMessage;
        private readonly bool _hasTimedOut;
        private readonly bool _requiresAllThreadsToRun;
        private readonly string _name;
        private readonly bool _hasThrownException;
        private string _internalName;

        public bool HasThrownException => _hasThrownException;

        public bool HasCancelled { get; }
        public override string DisplayName => _name;

        /// <summary>
        /// Overrides the base's empty internal name so the name passed to the constructor is
        /// reported.
        /// </summary>
        public override string InternalName => _internalName;
        public string StackTrace { get; }

        public bool HasTimedOut => _hasTimedOut;

        public bool RequiresAllThreadsToRun => _requiresAllThreadsToRun;

        /// <summary>
        /// Returns the error message rather than DisplayName as in BlankDataValue, so text output
        /// shows the failure itself.
        /// </summary>
        public  override string ToString()
        {
            return _errorMessage;
        }

        public InvalidDataValue(string name, string errorMessage, string internalName, bool hasTimedOut = false, bool requiresAllThreadsToRun = false, bool hasThrownException = false, bool hasCancelled = false, string stackTrace = null)
        {
            _errorMessage = errorMessage;
            _hasTimedOut = hasTimedOut;
            _requiresAllThreadsToRun = requiresAllThreadsToRun;
            _hasThrownException = hasThrownException;
            _name = name;
            _internalName = internalName;
            HasCancelled = hasCancelled;
            StackTrace = stackTrace;
        }

        public override IDataValue ChangeDisplayName(string newName)
        {
            // The renamed copy keeps the message, internal name and the timeout, all-threads and
            // thrown-exception flags; cancellation and stack trace take their defaults of false
            // and null.
            return new InvalidDataValue(newName,_errorMessage, _internalName,_hasTimedOut, _requiresAllThreadsToRun, _hasThrownException);
        }
    }
}

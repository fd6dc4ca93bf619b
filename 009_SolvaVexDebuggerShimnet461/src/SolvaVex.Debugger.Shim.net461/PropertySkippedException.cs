/*
 * Signals that reading a member's value was abandoned after a skip request. It carries the
 * member's qualified name so callers can report which one.
 */
using System;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class PropertySkippedException : Exception
    {
        private readonly string _propertyName;

        public string PropertyName => _propertyName;

        public PropertySkippedException(string message, string propertyName, Exception innerException = null) : base(message, innerException)
        {
            _propertyName = propertyName;
        }
    }
}

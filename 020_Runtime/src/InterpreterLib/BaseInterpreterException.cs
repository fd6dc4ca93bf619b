/*
 * Base exception for interpreter errors that can keep a copy of its stack trace;
 * PreserveStackTrace stores StackTrace only the first time, so later calls keep the first capture.
 */
using System;
using System.Runtime.Serialization;

namespace Ilrun
{
    [Serializable]
    public class BaseInterpreterException : Exception
    {
        public string OriginalStackTrace;
        public BaseInterpreterException()
        {
        }

        public BaseInterpreterException(string message) : base(message)
        {
        }

        public BaseInterpreterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BaseInterpreterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void PreserveStackTrace()
        {
            OriginalStackTrace = OriginalStackTrace ?? StackTrace;
        }
    }
}

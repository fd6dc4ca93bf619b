/*
 * Raised once the overall serialization time budget is used up; the error handler recognises it by
 * its type name.
 */
using System;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class SerializationTimedOutException : Exception
    {
        public SerializationTimedOutException() : base("OZ_SERIALIZATION_REACHED_TIMEOUT")
        {
        }
    }
}

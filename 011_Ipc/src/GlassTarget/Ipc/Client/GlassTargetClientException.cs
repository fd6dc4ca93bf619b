/*
 * Exception the client throws when an HTTP request to the target fails, keeping the
 * HttpRequestException as its inner exception; the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace SolvaVex.GlassTarget.Ipc.Client
{
    [Serializable]
    public class GlassTargetClientException : Exception
    {
        public GlassTargetClientException(string message, Exception inner) : base(message, inner)
        {
        }

        protected GlassTargetClientException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        { }
    }
}

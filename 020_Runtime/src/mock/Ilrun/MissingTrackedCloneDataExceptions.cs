/*
 * Exception type for tracked clone data that is absent, offering the usual message,
 * inner-exception and serialization constructors.
 */
namespace Ilrun.Tracking
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class MissingTrackedCloneDataException : Exception
    {
        public const string MissingPredictDataMessage = "n/a";

        public MissingTrackedCloneDataException() { }
        public MissingTrackedCloneDataException(string message) : base(message) { }
        public MissingTrackedCloneDataException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Deserialization constructor, paired with the Serializable attribute.
        /// </summary>
        protected MissingTrackedCloneDataException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }
}

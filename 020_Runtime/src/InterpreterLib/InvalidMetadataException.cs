using System;

namespace Ilrun
{
    using Microsoft.VisualStudio.Debugger.Metadata;

    /// <summary>
    /// The exception that's thrown when reading or validating metadata
    /// </summary>
    [global::System.Serializable]
    internal class InvalidMetadataException : InterpreterExecutionException
    {
        public readonly Assembly Assembly;

        /// <summary>
        /// No message is set; the assembly is available only through the Assembly field.
        /// </summary>
        public InvalidMetadataException(Assembly assembly)
        {
            Assembly = assembly;
        }
    }
}

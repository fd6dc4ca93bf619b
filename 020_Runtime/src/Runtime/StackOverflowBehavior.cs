namespace Ilrun
{
    /// <summary>
    /// Determines behavior when the interpreter detects a stack overflow.
    /// </summary>
    internal enum StackOverflowBehavior
    {
        /// <summary>
        /// Throw an InsufficientExecutionStackException.
        /// </summary>
        ThrowException,

        /// <summary>
        /// Immediately fail the evaluation.
        /// </summary>
        FailImmediately,
    }
}

using System;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Thrown when an exception is thrown in the expression being evaluated.
    /// </summary>
    public class ExceptionDuringStatementEvaluationException : Exception
    {
        /// <summary>
        /// Creates an instance of the <see cref="ExceptionDuringStatementEvaluationException"/>
        /// </summary>
        public ExceptionDuringStatementEvaluationException() : base("An exception will be thrown during this statement.")
        {
        }
    }
}

using System.Collections.Generic;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>The expressions that will throw in the code the debugger stopped in.</summary>
    public class ExceptionPrecognitionAnalysis
    {
        public ExceptionPrecognitionAnalysis(IReadOnlyList<ExceptionCausingExpression> exceptionCausingExpressions)
        {
            ExceptionCausingExpressions = exceptionCausingExpressions;
        }

        public IReadOnlyList<ExceptionCausingExpression> ExceptionCausingExpressions { get; }
    }
}

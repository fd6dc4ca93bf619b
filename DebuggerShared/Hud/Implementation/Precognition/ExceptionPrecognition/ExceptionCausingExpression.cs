using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>An expression ahead of the debugger that will throw, and the exception it will throw.</summary>
    public class ExceptionCausingExpression
    {
        public ExceptionCausingExpression(SyntaxNode offendingExpression, string exceptionType)
        {
            OffendingExpression = offendingExpression;
            ExceptionType = exceptionType;
        }

        public SyntaxNode OffendingExpression { get; }

        public string ExceptionType { get; }
    }
}

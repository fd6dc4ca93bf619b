/*
 * Treats two stack trace elements as equal when their ToString text matches. Hashes them from
 * method signature, source file and line number, using 0 for a missing file or line.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.Exceptions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    public class StackTraceElementEqualityComparer:IEqualityComparer<StackTraceElement>
    {
        public bool Equals(StackTraceElement firstElement, StackTraceElement secondElement)
        {
            return firstElement.ToString() == secondElement.ToString() ;
        }

        public int GetHashCode(StackTraceElement obj)
        {
            return (((obj.MethodSignature.GetHashCode() * 397) ^ (obj.SourceFile != null ? obj.SourceFile.GetHashCode() : 0)) * 397) ^ (obj.LineNumber?.GetHashCode() ?? 0);
        }
    }
}

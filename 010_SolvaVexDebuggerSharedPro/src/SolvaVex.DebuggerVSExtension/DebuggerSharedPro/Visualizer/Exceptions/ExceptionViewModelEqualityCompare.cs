/*
 * Decides whether two exception view models describe the same exception by comparing type full
 * name, message and call stack. This lets chains of inner exceptions from separate captures be
 * matched with SequenceEqual.
 */
using System.Collections.Generic;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    public class ExceptionViewModelEqualityCompare : IEqualityComparer<ExceptionViewModel>
    {
        public bool Equals(ExceptionViewModel first, ExceptionViewModel second)
        {
            // A null on either side gives false, even when both are null, because this check runs
            // before the reference check.
            if ((first == null) || (second == null))
            {
                return false;
            }

            if (ReferenceEquals(first, second))
            {
                return true;
            }

            var stackTraceComparer = new StackTraceElementEqualityComparer();

            // Call stacks must have the same length and match frame by frame under the stack trace
            // comparer.
            return string.Equals(first.ExceptionModel.ExceptionFullName, second.ExceptionModel.ExceptionFullName)
                && string.Equals(first.ExceptionModel.ExceptionMessage, second.ExceptionModel.ExceptionMessage)
                && first.ExceptionModel.CallStack.SequenceEqual(second.ExceptionModel.CallStack, stackTraceComparer);
        }

        public int GetHashCode(ExceptionViewModel obj)
        {
            // Combines the three part hashes as ((name * 397) ^ message) * 397 ^ stack, with 0 for
            // any null part.
            return (((obj.ExceptionModel.ExceptionFullName != null ? obj.ExceptionModel.ExceptionFullName.GetHashCode() : 0) * 397) ^ (obj.ExceptionModel.ExceptionMessage != null ? obj.ExceptionModel.ExceptionMessage.GetHashCode() : 0)) * 397 ^ (obj.ExceptionModel.CallStack != null ? obj.ExceptionModel.CallStack.GetHashCode() : 0);
        }
    }
}

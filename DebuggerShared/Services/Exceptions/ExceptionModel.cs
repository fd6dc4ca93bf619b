using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.Exceptions;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// An exception of the debugged process read from its debugger value: its type, its Message, the frames of its
    /// StackTrace and, from its InnerException, the exception it wraps.
    /// </summary>
    public class ExceptionModel : ISolvaVexExceptionDetails
    {
        private ExceptionModel(IDataValue exceptionValue, ExceptionModel innerException)
        {
            ExceptionValue = exceptionValue;
            ExceptionFullName = exceptionValue.ConcreteTypeReference;
            ExceptionShortName = ExceptionFullName.Substring(ExceptionFullName.LastIndexOf('.') + 1);
            ExceptionMessage = ReadText(exceptionValue, "Message");
            CallStack = (ReadText(exceptionValue, "StackTrace") ?? string.Empty)
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => new StackTraceElement(line))
                .ToList();
            InnerException = innerException;
        }

        public IDataValue ExceptionValue { get; }

        public string ExceptionFullName { get; }

        public string ExceptionShortName { get; }

        public string ExceptionMessage { get; }

        public IReadOnlyList<StackTraceElement> CallStack { get; }

        public ISolvaVexExceptionDetails InnerException { get; }

        /// <summary>
        /// The details of the exception <paramref name="value"/> holds; false, with the reason in <paramref name="buildError"/>,
        /// where the value is null or no exception (it has no Message).
        /// </summary>
        public static bool TryCreateExceptionModel(IDataValue value, out ExceptionModel model, out string buildError)
        {
            model = null;
            if (value == null || value.IsNull)
            {
                buildError = "There is no exception: the value is null";
                return false;
            }
            if (value.GetMemberForComparison("Message") == null)
            {
                buildError = value.DisplayName + " is not an exception: it has no Message";
                return false;
            }
            ExceptionModel inner = null;
            IDataValue innerValue = value.GetMemberForComparison("InnerException");
            if (innerValue != null && !innerValue.IsNull && !TryCreateExceptionModel(innerValue, out inner, out buildError))
            {
                return false;
            }
            model = new ExceptionModel(value, inner);
            buildError = null;
            return true;
        }

        private static string ReadText(IDataValue exceptionValue, string memberName)
        {
            IDataValue member = exceptionValue.GetMemberForComparison(memberName);
            return member == null || member.IsNull ? null : member.PrimitiveValue as string;
        }
    }
}

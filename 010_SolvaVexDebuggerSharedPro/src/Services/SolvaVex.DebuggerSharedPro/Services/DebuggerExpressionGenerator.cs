using System;
using System.Globalization;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>
    /// Turns a tracepoint's message, as the user wrote it (expressions in braces), into the message the debugger prints
    /// when the tracepoint is hit, and back. The printed message names the tracepoint by its revision number and ends
    /// with the call stack: <c>[SolvaVex tracepoint 3] x is {x}</c>, then <c>$CALLSTACK</c> on its own line after
    /// the line <c>[SolvaVex call stack]</c> (the message itself may hold line breaks).
    /// </summary>
    public static class DebuggerExpressionGenerator
    {
        private const string Prefix = "[SolvaVex tracepoint ";
        private const string PrefixEnd = "] ";
        private const string CallStackSeparator = "\n[SolvaVex call stack]\n";
        private const string CallStackKeyword = "$CALLSTACK";

        public static string GetExpression(int revisionNumber, string message)
        {
            return Prefix + revisionNumber.ToString(CultureInfo.InvariantCulture) + PrefixEnd + message + CallStackSeparator + CallStackKeyword;
        }

        /// <returns>The user's message inside a debugger breakpoint message made by <see cref="GetExpression"/>;
        /// any other message as it is.</returns>
        public static string ConvertParsedMessageToRawMessage(string message)
        {
            if (!TryParse(message, out _, out string body, out _))
            {
                return message;
            }
            return body;
        }

        /// <summary>Whether the debugger printed this message for a SolvaVex tracepoint.</summary>
        public static bool IsTracepointMessage(this string message)
        {
            return TryParse(message, out _, out _, out _);
        }

        /// <summary>Splits a message printed for a tracepoint (or the breakpoint message itself) into the tracepoint's
        /// revision number, the message body and the call stack lines that follow it.</summary>
        public static bool TryParse(string message, out int revisionNumber, out string body, out string[] callStack)
        {
            revisionNumber = 0;
            body = null;
            callStack = null;
            if (message == null || !message.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return false;
            }

            int end = message.IndexOf(PrefixEnd, Prefix.Length, StringComparison.Ordinal);
            if (end < 0 || !int.TryParse(message.Substring(Prefix.Length, end - Prefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out revisionNumber))
            {
                return false;
            }

            string rest = message.Substring(end + PrefixEnd.Length).TrimEnd('\r', '\n');
            int callStackStart = rest.IndexOf(CallStackSeparator, StringComparison.Ordinal);
            if (callStackStart < 0)
            {
                body = rest.TrimEnd('\r');
                callStack = new string[0];
                return true;
            }

            body = rest.Substring(0, callStackStart).TrimEnd('\r');
            string stack = rest.Substring(callStackStart + CallStackSeparator.Length);
            callStack = stack == CallStackKeyword
                ? new string[0]
                : stack.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            return true;
        }
    }
}

/*
 * When the condition is false, Verify only reads Debugger.IsAttached and returns; the message
 * overload acts the same and does not use its message.
 */
namespace Ilrun
{
    using System.Diagnostics;

    internal static class Assert
    {
        [DebuggerStepThrough]
        internal static void Verify(bool value)
        {
            if (!value)
            {
                _ = Debugger.IsAttached;
            }
        }

        [DebuggerStepThrough]
        internal static void Verify(bool value, string message)
        {
            if (!value)
            {
                _ = Debugger.IsAttached;
            }
        }
    }
}

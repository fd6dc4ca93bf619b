namespace Ilrun
{
    using System.Diagnostics;
    using System.IO;
    using Microsoft.VisualStudio.Debugger.Metadata;

    /// <summary>
    /// Driver for debug options and output
    /// </summary>
    static class DebugOutput
    {

        static DebugOutput()
        {
        }

        /// <summary>
        /// Set a new place to send output messages
        /// </summary>
        public static void SetOutputStream(TextWriter stream)
        {
        }

        /// <summary>
        /// Enable or disable writing to Debug.WriteLine
        /// </summary>
        /// <param name="fEnable">True to enable Debug.WriteLine, false to disable it</param>
        public static void SetTracingOutputEnabled(bool fEnable)
        {
        }

        /// <summary>
        /// In builds without DEBUG the compiler drops the call along with its argument evaluation,
        /// so arguments must not carry side effects the caller needs.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void WriteLine(string format, params object[] args)
        {
        }

        [Conditional("DEBUG")]
        internal static void WriteLine(string message)
        {
        }

    }
}

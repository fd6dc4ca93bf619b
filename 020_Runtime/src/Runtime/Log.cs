using System.Diagnostics;
using System.Globalization;

namespace Ilrun
{
    /// <summary>
    /// The interpreter's trace: a line per step, to the trace listeners of a DEBUG build.
    /// </summary>
    internal static class Log
    {
        [Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] args)
        {
            Debug.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), "Ilrun");
        }
    }
}

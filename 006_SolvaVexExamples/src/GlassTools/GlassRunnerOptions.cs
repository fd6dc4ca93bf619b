/*
 * Immutable launch settings whose ToArguments method renders the mode and port as dash-prefixed
 * keys with quoted values; WaitForSignal is used only by the runner and never becomes an argument.
 */
using System.Collections.Generic;

namespace GlassTools
{
    sealed public class GlassRunnerOptions
    {
        public int ServerPort { get; }
        public bool WaitForSignal { get; }
        public string Mode { get; }

        public GlassRunnerOptions(string mode, int serverPort, bool waitForSignal = false)
        {
            Mode = mode;
            ServerPort = serverPort;
            WaitForSignal = waitForSignal;
        }

        public string ToArguments()
        {
            void mkArg(LinkedList<string> list, string argKey, string argVal)
            {
                // Null values are skipped, so a null Mode drops "-mode" entirely, while the port
                // always appears because its text is never null.
                if (argVal != null)
                {
                    list.AddLast("-" + argKey + " \"" + argVal + "\"");
                }
            }

            var args = new LinkedList<string>();
            mkArg(args, "mode", Mode);
            mkArg(args, "serverPort", ServerPort.ToString());
            // For example, mode "x" and port 5000 give: -mode "x" -serverPort "5000".
            return string.Join(" ", args);
        }
    }
}

/*
 * Wraps a DbgEng engine: it attaches to a live process without suspending it, loads the SOS
 * extension that matches the loaded runtime, and runs commands while capturing their text output.
 * SOS commands passed to Execute depend on the extension that Attach loaded, so Attach has to come
 * first.
 */
using System;
using System.Linq;
using System.Text;
using MS.Debuggers.DbgEng;

namespace DebuggerHost
{
    internal class DebuggerHost : IDebuggerCommandExecutor, IDisposable
    {
        private readonly DebugEngine _debugEngine;

        public DebuggerHost(DebugEngine debugEngine)
        {
            _debugEngine = debugEngine;
        }

        public void Attach(int processId)
        {
            _debugEngine.AttachProcess((uint) processId, AttachFlags.DEBUG_ATTACH_NONINVASIVE | AttachFlags.DEBUG_ATTACH_NONINVASIVE_NO_SUSPEND);
            // The attach is completed by waiting on its event before the module list is read
            // below.
            _debugEngine.WaitForEvent(0);

            var loadCommand = GetSosLoadCommand();
            _debugEngine.Execute(loadCommand);
        }

        public string Execute(string command)
        {
            var sb = new StringBuilder();
            EventHandler<DebugOutputEventArgs> handleOutput = (sender, args) => sb.Append(args.Output);
            // Output is collected only while this handler is subscribed; the finally block removes
            // it so that text from later commands doesn't land in this buffer.
            _debugEngine.DebugOutput += handleOutput;

            try
            {
                _debugEngine.Execute(command);
            }
            finally
            {
                _debugEngine.DebugOutput -= handleOutput;
            }
            
            return sb.ToString();

        }

        private string GetSosLoadCommand()
        {
            var modules = _debugEngine.Modules.ToList();

            // Checked in this order, so the first runtime module found decides; if none is loaded,
            // NotSupportedException is thrown.
            if (modules.FirstOrDefault(m => m.Name.Equals("mscorwks", StringComparison.InvariantCultureIgnoreCase)) != null)
            {
                return ".loadby sos mscorwks";
            }

            if (modules.FirstOrDefault(m => m.Name.Equals("clr", StringComparison.InvariantCultureIgnoreCase)) != null)
            {
                return ".loadby sos clr";
            }

            if (modules.FirstOrDefault(m => m.Name.Equals("coreclr", StringComparison.InvariantCultureIgnoreCase)) != null)
            {
                return ".loadby sos coreclr";
            }

            throw new NotSupportedException("Unsupported CLR version");
        }

        public void Dispose()
        {
            _debugEngine?.Dispose();
        }
    }
}

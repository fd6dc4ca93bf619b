/*
 * Launches an external executable with command-line arguments built from the options, then wraps
 * the resulting process and the server port in a GlassInstance. When WaitForSignal is set, it
 * blocks until the launched program signals a named event whose name is the port's text, and
 * throws GlassRunnerException if that takes longer than 100 seconds. A debugger flag is appended
 * when this process already has a debugger attached or AttachDebugger was set, for example through
 * the fluent WithAttachDebugger, which returns the same runner.
 */
using GlassTools;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Threading;

namespace GlassTools
{
    sealed public class GlassRunner
    {
        private readonly string executablePath;
        private readonly string workingDirectory;

        public bool AttachDebugger { get; set; }

        /// <summary>
        /// Sets the flag and returns this runner, so it can be chained before RunGlass.
        /// </summary>
        public GlassRunner WithAttachDebugger()
        {
            AttachDebugger = true;
            return this;
        }

        public GlassRunner(string executablePath, string workingDirectory)
        {
            this.executablePath = executablePath;
            this.workingDirectory = workingDirectory;
        }

        public GlassInstance RunGlass(GlassRunnerOptions options)
        {
            EventWaitHandle eventHandle = null;
            if (options.WaitForSignal)
            {
                // The event is created before the process starts, so it already exists when the
                // child signals it; for port 5000 its name is "5000". It starts unsignaled, and
                // AutoReset clears it again after one wait succeeds.
                eventHandle = new EventWaitHandle(false, EventResetMode.AutoReset, options.ServerPort.ToString());
            }

            var args = options.ToArguments();

            // Either an attached debugger or the property is enough; for example, running under a
            // debugger with AttachDebugger false still adds the flag.
            if(Debugger.IsAttached || AttachDebugger)
            {
                args += " -attachDebugger";
            }

            // UseShellExecute true makes the shell start the executable, with the working
            // directory taken from the constructor.
            var process = Process.Start(new ProcessStartInfo(executablePath)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = true,
                Arguments = args
            });

            // The && short-circuits, so eventHandle is only used when WaitForSignal is true, which
            // is exactly when it was created.
            if (options.WaitForSignal && !eventHandle.WaitOne(TimeSpan.FromSeconds(100)))
            {
                throw new GlassRunnerException("Timeout when waiting for glass2.exe signal.");
            }

            return new GlassInstance(options.ServerPort, process);
        }
    }


    /// <summary>
    /// Raised by RunGlass when the launched program does not signal within the wait limit.
    /// </summary>
    [Serializable]
    public class GlassRunnerException : Exception
    {
        public GlassRunnerException(string message) : base(message)
        {
        }
        public GlassRunnerException(string message, Exception inner) : base(message, inner)
        {
        }
        protected GlassRunnerException(
        SerializationInfo info,
        StreamingContext context) : base(info, context)
        {
        }
    }
}

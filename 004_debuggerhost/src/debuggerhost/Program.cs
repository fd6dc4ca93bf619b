/*
 * Command-line entry point: it validates a process ID and a type name, attaches the debugger host
 * to that process, and runs DumpMtCommand. That command writes the type's object addresses to a
 * per-process binary file in the temp folder. Each failure path ends the process with its own exit
 * code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DebuggerHost.Commands;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using MS.Debuggers.DbgEng;

namespace DebuggerHost
{
    public class Program
    {
        #region Consts

        /// <summary>
        /// Exit codes: -1 for any unexpected exception, 2 for bad arguments, 3 for an exited
        /// process, and 66 when the type name matches in more than one module.
        /// </summary>
        private const int GeneralExceptionErrorCode = -1;
        private const int InvalidArgumentsErrorCode = 2;
        private const int TargetProcessDoesNotExist = 3;
        private const int AmbiguousTypeErrorCode = 66;

        #endregion
        public static void Main(string[] args)
        {
            try
            {
                if (args.Length != 2)
                {
                    Console.WriteLine("Usage: {0} <pid> <windbg type name>",
                        Path.GetFileName(Environment.GetCommandLineArgs()[0]));
                    Environment.Exit(InvalidArgumentsErrorCode);
                }
                

                // Get Process ID
                if (!int.TryParse(args[0], out int processId))
                {
                    Console.WriteLine("Invalid Process ID specified: numeric input only.");
                    Environment.Exit(InvalidArgumentsErrorCode);
                }

                using (var process = Process.GetProcessById(processId))
                {
                    if (process.HasExited)
                    {
                        Console.WriteLine("Invalid Process ID specified: process does not exist.");
                        Environment.Exit(TargetProcessDoesNotExist);
                    }
                }

                // Get type name
                var typeName = args[1];

                // E.g. process 4242 gives a file name ending in "_4242.bin"; File.Create
                // overwrites an earlier file for the same ID.
                var outputFile = Path.Combine(Consts.TempFolder, string.Format("SolvaVexObjectDump_{0}.bin", processId));
                using (var debugger = new DebuggerHost(new DebugEngine()))
                {
                    debugger.Attach(processId);

                    // The writer is disposed inside the debugger's using block, so the file is
                    // flushed and closed before the engine is released.
                    using (var outputFileStream = File.Create(outputFile))
                    using (var writer = new BinaryWriter(outputFileStream))
                    {
                        var dumpMtCommand = new DumpMtCommand(debugger, writer);
                        dumpMtCommand.Execute(typeName);
                    }
                }
            }
            catch (AmbiguousMatchException)
            {
                // Ambiguous names exit without logging, while every other exception is logged
                // first.
                Environment.Exit(AmbiguousTypeErrorCode);
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Error("An exception occurred:\r\n" + ex);
                Environment.Exit(GeneralExceptionErrorCode);
            }
        }
    }
}

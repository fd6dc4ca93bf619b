using System;
using System.IO;

namespace SolvaVex.Infrastructure.Common
{
    public static class Consts
    {
        public static SolvaVexDebuggerMode SolvaVexDebuggerMode { get; set; } = SolvaVexDebuggerMode.VisualStudio;

        /// <summary>Visual Studio's command that starts debugging.</summary>
        public const string CmdStartDebugging = "Debug.Start";

        /// <summary>Visual Studio's command that opens the Quick Watch window.</summary>
        public const string CmdQuickWatch = "Debug.QuickWatch";

        /// <summary>Visual Studio's debugger commands that move or end the debugged program's execution.</summary>
        public const string CmdStepOver = "Debug.StepOver";
        public const string CmdStepInto = "Debug.StepInto";
        public const string CmdRunToCursor = "Debug.RunToCursor";
        public const string CmdSetNextStatement = "Debug.SetNextStatement";
        public const string CmdStopDebugging = "Debug.StopDebugging";

        public static string TempFolder => EnsureFolder(Path.Combine(Path.GetTempPath(), "SolvaVex"));

        public static string LogFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SolvaVex", "Logs");

        public static string UninstallWatchdogExecutableName => "UninstallWatcher.exe";

        public static string UninstallWatchdogPath => Path.Combine(TempFolder, "UninstallWatchdog");

        public static string UninstallWatchdogExecutablePath => Path.Combine(UninstallWatchdogPath, UninstallWatchdogExecutableName);

        /// <summary>Where the expression evaluator's compiled query (the <c>&lt;&gt;x.&lt;&gt;m0</c> assembly) is written, for the LINQ analysis to weave.</summary>
        /// <summary>The folder a shared dump is written to (the caller creates it).</summary>
        public static string GetDumpFolder(string dumpId) => Path.Combine(TempFolder, "Dumps", dumpId);

        public static string PEPath => Path.Combine(TempFolder, "SolvaVexQuery.dll");

        public static string GetAssemblyPathByType(Type type)
        {
            var location = type.Assembly.Location;
            return string.IsNullOrEmpty(location) ? null : Path.GetDirectoryName(location);
        }

        private static string EnsureFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

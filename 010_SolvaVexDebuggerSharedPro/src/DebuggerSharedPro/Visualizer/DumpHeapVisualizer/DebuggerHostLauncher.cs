/*
 * Runs an external DebuggerHost.exe against a debugged process and waits for it to finish, turning
 * its exit code into exceptions. The path joins this assembly's folder, a DebuggerHost folder, a
 * 32-bit or 64-bit folder chosen for the target process, and the executable name. The arguments
 * are the process id and the quoted type name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using DebuggerShared.Visualizer.Controller.DebugLaunchers;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer
{
  internal static class DebuggerHostLauncher
  {
    /// <summary>
    /// Exit code the host uses for an ambiguous type name; Launch maps it to
    /// AmbiguousMatchException.
    /// </summary>
    private const int AmbiguousTypeErrorCode = 66;

    private static string GetPathToDebuggerHost(int pid)
    {
      string workerPath;
      // The process is opened only to check it is still running and is disposed at once;
      // GetProcessById throws if no process has that id.
      using (Process p = Process.GetProcessById(pid))
      {
        if (p.HasExited)
        {
          throw new InvalidOperationException($"The process with id {p.Id} has already exited");
        }
      }


      workerPath = PathExtensions.Combine(new[]
      {
        Consts.GetAssemblyPathByType(typeof(DebuggerHostLauncher)),
        "DebuggerHost",
        ProcessUtils.Get32BitOr64BitFolderName(pid),
        "DebuggerHost.exe"
      });
      Logger.SolvaVex.InfoFormat("Debugger host path is: {0}", workerPath);
      return workerPath;
    }

    public static void Launch(int pid, string winDbgTypeName)
    {
      // Embedded quotes are backslash-escaped so the name stays one quoted argument: a"b becomes
      // a\"b. A null name gives an empty quoted argument.
      var escapedTypeName = winDbgTypeName?.Replace("\"", "\\\"");
      var processStartInfo = new ProcessStartInfo(GetPathToDebuggerHost(pid))
      {
        UseShellExecute = true,
        WorkingDirectory = Consts.GetAssemblyPathByType(typeof(DebuggerHostLauncher)),
        WindowStyle = ProcessWindowStyle.Hidden,
        Arguments = $"{pid} \"{escapedTypeName}\""
      };
      using (Process process = Process.Start(processStartInfo))
      {
        // Blocks the calling thread until the host exits.
        process.WaitForExit();
        var exitCode = process.ExitCode;
        if (exitCode != 0)
        {
          // Zero means success; 66 becomes AmbiguousMatchException and any other nonzero code
          // becomes InvalidOperationException.
          if (exitCode == AmbiguousTypeErrorCode) throw new AmbiguousMatchException();
          throw new InvalidOperationException("An error occurred while trying to visualize instances.");
        }
      }
    }
  }
}

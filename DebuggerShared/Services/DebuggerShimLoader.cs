using System;
using System.IO;
using DebuggerShared.Helpers.Exceptions;
using EnvDTE80;

namespace DebuggerShared.Services
{
    /// <summary>
    /// Loads SolvaVex's debugger shim (<c>SolvaVex.Debugger.Shim.dll</c>, beside SolvaVex's own assemblies) into the debugged
    /// process, so that expressions can call its serializer there.
    /// </summary>
    public static class DebuggerShimLoader
    {
        public enum CantLoadShimReason
        {
            MINI_DUMP,
            WINDOWS_PHONE,
            WINDOWS_STORE,
            SILVERLIGHT,
            NotInDebugMode,
            DumpFileDebugging = MINI_DUMP,
            WindowsPhone = WINDOWS_PHONE,
            Windows8AndUp = WINDOWS_STORE,
            Silverlight = SILVERLIGHT
        }

        private const string ShimAssemblyFileName = "SolvaVex.Debugger.Shim.dll";
        private const int LoadTimeoutMilliseconds = 10000;

        public static bool CanLoadShim()
        {
            return CanLoadShim(out _);
        }

        /// <summary>Whether the debugged process can load an assembly: not a crash dump, nor a platform without loading from a file.</summary>
        public static bool CanLoadShim(out CantLoadShimReason reason)
        {
            reason = CantLoadShimReason.MINI_DUMP;
            var debugger = VisualStudioServices.DteDebugger;
            var process = debugger.CurrentProcess;
            var processName = process?.Name ?? string.Empty;
            var programName = debugger.CurrentProgram?.Name ?? string.Empty;
            var transportName = (process as Process2)?.Transport?.Name ?? string.Empty;

            if (debugger.CurrentMode != EnvDTE.dbgDebugMode.dbgBreakMode)
            {
                reason = CantLoadShimReason.NotInDebugMode;
                return false;
            }
            if (processName.EndsWith(".dmp", StringComparison.OrdinalIgnoreCase))
            {
                reason = CantLoadShimReason.MINI_DUMP;
                return false;
            }
            if (transportName.IndexOf("Phone", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                reason = CantLoadShimReason.WINDOWS_PHONE;
                return false;
            }
            if (programName.IndexOf("Silverlight", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                reason = CantLoadShimReason.SILVERLIGHT;
                return false;
            }
            if (programName.IndexOf(".NET Native", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                reason = CantLoadShimReason.WINDOWS_STORE;
                return false;
            }

            return true;
        }

        /// <summary>Loads the shim found in <paramref name="folder"/> into the debugged process (loading it again does nothing).</summary>
        public static void LoadShim(string folder)
        {
            var shimPath = Path.Combine(folder, ShimAssemblyFileName);
            var expression = VisualStudioServices.DteDebugger.GetExpression(
                $"System.Reflection.Assembly.LoadFrom(@\"{shimPath}\")", true, LoadTimeoutMilliseconds);
            if (expression != null && expression.IsValidValue)
            {
                return;
            }

            var error = expression?.Value ?? string.Empty;
            if (error.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new FuncEvalTimedOutException($"Loading {shimPath} into the debugged process timed out: {error}");
            }

            throw new SolvaVexException($"Failed to load {shimPath} into the debugged process: {error}");
        }
    }
}

using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using DebuggerShared.Services;
using DebuggerShared.Helpers.Exceptions;
using Microsoft.VisualStudio.Shell;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>The probe that the rewritten LINQ queries call inside the debugged program (SolvaVex.Debugger.Probe).</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProbeInjector
    {
        /// <summary>The probe's file, beside the extension's assembly.</summary>
        public const string DebuggerProbeDllName = "SolvaVex.Debugger.Probe.dll";

        /// <summary>The serializer the probe was once built with; loaded first where it stands beside the probe.</summary>
        public const string ProtobufDllName = "protobuf-net.dll";

        private const int LoadTimeoutMilliseconds = 10000;

        /// <summary>
        /// Loads the probe found in <paramref name="folder"/> (and protobuf-net, where it stands there) into the debugged
        /// process. A process whose runtime cannot load them (older than .NET Framework 4.0) gives a
        /// <see cref="BadImageFormatException"/>; any other failure a <see cref="SolvaVexException"/>.
        /// </summary>
        public async Task LoadProbeAndProtobuf(string folder)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var protobufPath = Path.Combine(folder, ProtobufDllName);
            if (File.Exists(protobufPath))
            {
                LoadIntoDebuggee(protobufPath);
            }
            LoadIntoDebuggee(Path.Combine(folder, DebuggerProbeDllName));
        }

        private static void LoadIntoDebuggee(string path)
        {
            var expression = VisualStudioServices.DteDebugger.GetExpression(
                $"System.Reflection.Assembly.LoadFrom(@\"{path}\")", true, LoadTimeoutMilliseconds);
            if (expression != null && expression.IsValidValue)
            {
                return;
            }

            var error = expression?.Value ?? string.Empty;
            if (error.IndexOf(nameof(BadImageFormatException), StringComparison.Ordinal) >= 0)
            {
                throw new BadImageFormatException($"The debugged process cannot load {path}: {error}", path);
            }
            throw new SolvaVexException($"Failed to load {path} into the debugged process: {error}");
        }
    }
}

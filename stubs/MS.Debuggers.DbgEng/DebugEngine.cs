// Stands in for MS.Debuggers.DbgEng.DebugEngine, the managed wrapper of the Windows debugger engine (dbgeng) with SOS.
// It attaches to a live .NET process on this machine: the attach completes (WaitForEvent) by capturing the process's
// heap with the dotnet-dump tool (the repository's local dotnet tool, `dotnet tool restore`), and the SOS commands
// (`!DumpHeap ...`) are answered by dotnet-dump's SOS on that capture, in the output format of SOS in the debugger.
// The attach is always non-invasive (the process runs on while its heap is captured), whatever the flags say.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MS.Debuggers.DbgEng
{
    public class DebugEngine : IDisposable
    {
        private static readonly Regex StatRow = new Regex(@"^(?<mt>\s*[\da-f]{8,16}\s+)(?<sizes>[\d,]+\s+[\d,]+)(?<name>\s.*)$");
        private static readonly Regex DigitGroup = new Regex(@"(?<=\d),(?=\d{3}\b)");

        private int _processId;
        private string _dumpFile;
        private List<DebugModule> _modules = new List<DebugModule>();
        private bool _sosLoaded;

        public event EventHandler<DebugOutputEventArgs> DebugOutput;

        public IEnumerable<DebugModule> Modules => _modules;

        public void AttachProcess(uint processId, AttachFlags attachFlags)
        {
            using (Process.GetProcessById((int) processId))
            {
                _processId = (int) processId;
            }
        }

        public void WaitForEvent(uint timeout)
        {
            _modules = ReadModules(_processId);
            _dumpFile = Path.Combine(Path.GetTempPath(), $"dbgeng_{_processId}_{Guid.NewGuid():N}.dmp");
            var output = RunDotnetDump($"collect -p {_processId} --type Heap -o \"{_dumpFile}\"");
            if (!File.Exists(_dumpFile))
            {
                throw new InvalidOperationException($"Could not attach to process {_processId}: {output}");
            }
        }

        public void Execute(string command)
        {
            command = command.Trim();
            if (command.StartsWith(".loadby "))
            {
                var module = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Last();
                _sosLoaded = _modules.Any(m => m.Name.Equals(module, StringComparison.OrdinalIgnoreCase));
                if (!_sosLoaded)
                {
                    Output($"Unable to find module '{module}'\n");
                }
            }
            else if (command.StartsWith("!"))
            {
                Output(_sosLoaded ? RunSos(command.Substring(1)) : $"No export {command.Substring(1).Split(' ')[0]} found\n");
            }
            else
            {
                Output($"Couldn't resolve error at '{command}'\n");
            }
        }

        private string RunSos(string command)
        {
            var output = RunDotnetDump($"analyze \"{_dumpFile}\" -c \"{command}\" -c exit");
            var sb = new StringBuilder();
            foreach (var line in output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => !l.StartsWith("Loading core dump:")))
            {
                // SOS in the debugger prints counts and sizes without digit grouping; dotnet-dump's SOS groups them.
                var row = StatRow.Match(line);
                sb.Append(row.Success
                    ? row.Groups["mt"].Value + DigitGroup.Replace(row.Groups["sizes"].Value, "") + row.Groups["name"].Value
                    : line).Append('\n');
            }

            return sb.ToString();
        }

        private static List<DebugModule> ReadModules(int processId)
        {
            return File.ReadAllLines($"/proc/{processId}/maps")
                .Select(line => line.Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length == 6 && fields[5].StartsWith("/"))
                .Select(fields => fields[5].Trim())
                .Distinct()
                .Select(path => new DebugModule(path))
                .ToList();
        }

        private static string RunDotnetDump(string arguments)
        {
            var info = new ProcessStartInfo("dotnet", "tool run dotnet-dump " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(typeof(DebugEngine).Assembly.Location)
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        private void Output(string text)
        {
            DebugOutput?.Invoke(this, new DebugOutputEventArgs(text));
        }

        public void Dispose()
        {
            if (_dumpFile != null && File.Exists(_dumpFile))
            {
                File.Delete(_dumpFile);
            }
        }
    }
}

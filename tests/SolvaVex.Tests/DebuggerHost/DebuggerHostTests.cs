using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.DebuggerHost
{
    [CollectionDefinition(nameof(DebuggerHostTests), DisableParallelization = true)]
    [Collection(nameof(DebuggerHostTests))]
    public class DebuggerHostTests
    {
        internal const int ItemCount = 25;

        private static Process Start(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
        }

        // The target program (tests/DebuggerHostTarget, built beside this project) holds ItemCount TargetItem objects.
        internal static Process StartTarget()
        {
            var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var target = Path.GetFullPath(Path.Combine(baseDirectory.FullName, "..", "..", "..", "..", "DebuggerHostTarget",
                "bin", baseDirectory.Parent.Name, "net10.0", "DebuggerHostTarget.dll"));
            var process = Start("dotnet", $"\"{target}\" {ItemCount}");
            Assert.Equal("ready", process.StandardOutput.ReadLine());
            return process;
        }

        internal static void Stop(Process target)
        {
            target.StandardInput.WriteLine();
            if (!target.WaitForExit(10000))
            {
                target.Kill();
            }
            target.Dispose();
        }

        private static int RunDebuggerHost(string arguments, out string output)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DebuggerHost.exe");
            using (var host = Start("mono", $"\"{exe}\" {arguments}"))
            {
                var error = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd();
                Assert.True(host.WaitForExit(120000), "DebuggerHost did not finish");
                output += error.Result;
                return host.ExitCode;
            }
        }

        private static string DumpFile(int processId)
        {
            var file = Path.Combine(Consts.TempFolder, $"SolvaVexObjectDump_{processId}.bin");
            File.Delete(file);
            return file;
        }

        [Fact]
        public void DumpsTheFreeMethodTableAndTheAddressOfEveryInstanceOfTheType()
        {
            var target = StartTarget();
            try
            {
                var file = DumpFile(target.Id);

                var exitCode = RunDebuggerHost($"{target.Id} DebuggerHostTarget.TargetItem", out var output);

                Assert.True(exitCode == 0, output);
                var bytes = File.ReadAllBytes(file);
                var values = Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToInt64(bytes, i * 8)).ToArray();
                Assert.Equal((1 + ItemCount) * 8, bytes.Length);
                var freeMt = values[0];
                var addresses = values.Skip(1).ToArray();
                Assert.NotEqual(0, freeMt);
                Assert.Equal(ItemCount, addresses.Distinct().Count());
                Assert.DoesNotContain(freeMt, addresses);
                Assert.All(addresses, address => Assert.Equal(0, address % 8));
            }
            finally
            {
                Stop(target);
            }
        }

        [Fact]
        public void WritesAnEmptyDumpForATypeThatIsNotOnTheHeap()
        {
            var target = StartTarget();
            try
            {
                var file = DumpFile(target.Id);
                File.WriteAllBytes(file, new byte[64]); // an earlier run's longer dump is replaced, not overwritten in place

                var exitCode = RunDebuggerHost($"{target.Id} DebuggerHostTarget.NoSuchType", out var output);

                Assert.True(exitCode == 0, output);
                Assert.Equal(0, new FileInfo(file).Length);
            }
            finally
            {
                Stop(target);
            }
        }

        [Fact]
        public void ExitsWithTwoOnAWrongArgumentCount()
        {
            var exitCode = RunDebuggerHost("12345", out var output);

            Assert.Equal(2, exitCode);
            Assert.Contains("Usage", output);
        }
    }
}

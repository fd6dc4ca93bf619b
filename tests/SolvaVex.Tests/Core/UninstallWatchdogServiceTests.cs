using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.Core
{
    [Collection("UninstallWatcher")] // a watcher quits when another one runs
    public class UninstallWatchdogServiceTests
    {
        // The command lines of the processes on this machine that run the given program.
        private static (int Pid, string[] Arguments)[] ProcessesRunning(string program)
        {
            return Directory.GetDirectories("/proc")
                .Select(dir => (Dir: dir, Pid: int.TryParse(Path.GetFileName(dir), out var pid) ? pid : 0))
                .Where(p => p.Pid != 0)
                .Select(p =>
                {
                    try { return (p.Pid, Arguments: File.ReadAllText(Path.Combine(p.Dir, "cmdline")).Split('\0')); }
                    catch (IOException) { return (p.Pid, Arguments: new string[0]); }
                })
                .Where(p => p.Arguments.Contains(program))
                .ToArray();
        }

        [Fact]
        public void StartsTheUninstallWatcherWithTheExtensionAssemblyPathWhenVisualStudioShutsDown()
        {
            var watcherPath = Consts.UninstallWatchdogExecutablePath;
            var assemblyPath = typeof(UninstallWatchdogService).Assembly.Location;
            var service = new UninstallWatchdogService();
            service.Start();
            Assert.True(File.Exists(watcherPath), "the watcher was not copied to " + watcherPath);
            Assert.Empty(ProcessesRunning(watcherPath));

            VisualStudioEvents.OnBeginShutdown();

            var started = ProcessesRunning(watcherPath);
            for (var waited = 0; started.Length == 0 && waited < 20000; waited += 100)
            {
                Thread.Sleep(100);
                started = ProcessesRunning(watcherPath);
            }
            try
            {
                Assert.Single(started);
                Assert.Equal(assemblyPath, started[0].Arguments.SkipWhile(a => a != watcherPath).Skip(1).First());
            }
            finally
            {
                foreach (var process in started)
                {
                    Process.GetProcessById(process.Pid).Kill();
                }
            }
        }
    }
}

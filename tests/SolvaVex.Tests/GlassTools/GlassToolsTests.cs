using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GlassTools;
using PredictTestResource;
using SolvaVex.GlassTarget.Ipc;
using SolvaVex.Tests.Ipc;
using Xunit;

namespace SolvaVex.Tests.GlassTools
{
    public class GlassToolsTests
    {
        private static readonly string Directory = AppDomain.CurrentDomain.BaseDirectory;

        // Glass starts the target itself; under Mono every program's process is "mono", so it is found by its command line.
        private static void KillTarget(ushort port)
        {
            foreach (var process in Process.GetProcesses())
            {
                var commandLine = $"/proc/{process.Id}/cmdline";
                if (File.Exists(commandLine) && File.ReadAllText(commandLine).Replace('\0', ' ').Contains($"GlassTarget.exe {port}"))
                {
                    process.Kill();
                }
            }
        }

        // The Glass host is started without waitForSignal (named events do not cross processes under Mono): wait for it to answer.
        private static void WaitUntilAnswering(GlassClient client)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    client.DebuggerGetState();
                    return;
                }
                catch (GlassClientRequestFailedException) when (attempt < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void GlassRunsATargetMethodAndAnswersItsExceptionAndASessionWithoutSnapshotsFailsToConvert()
        {
            var targetPort = GlassTargetIpcTests.FreeLocalPort();
            using (var glass = new GlassRunner(Path.Combine(Directory, "glass2.exe"), Directory)
                .RunGlass(new GlassRunnerOptions("Test", GlassTargetIpcTests.FreeLocalPort())))
            using (var client = glass.GetClient())
            {
                try
                {
                    WaitUntilAnswering(client);
                    client.RunProcess("Default", Path.Combine(Directory, "GlassTarget.exe"), targetPort.ToString());
                    client.ConnectToTarget("GlassTargetReady", targetPort);

                    client.RunMethod(new MethodIdentifier(typeof(ThrowingRun).GetMethod(nameof(ThrowingRun.Run))));

                    Assert.Contains("ThrowingRun failed on purpose", client.DebuggerWaitForMethodRunResult());
                    Assert.Throws<GlassClientConversionException>(() => client.GetSession());
                }
                finally
                {
                    KillTarget(targetPort);
                }
            }
        }
    }
}

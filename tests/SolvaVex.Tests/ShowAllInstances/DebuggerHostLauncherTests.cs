using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Tests.DebuggerHost;
using Xunit;

namespace SolvaVex.Tests.ShowAllInstances
{
    [Collection(nameof(DebuggerHostTests))]
    public class DebuggerHostLauncherTests
    {
        [Fact]
        public void LaunchesDebuggerHostOnTheProcessWhichDumpsTheAddressesOfTheTypesInstances()
        {
            var target = DebuggerHostTests.StartTarget();
            try
            {
                // the file ShowAllInstancesService.GetBinaryFilePath names for the debugged process
                var file = Path.Combine(Consts.TempFolder, $"SolvaVexObjectDump_{target.Id}.bin");
                File.Delete(file);

                DebuggerHostLauncher.Launch(target.Id, "DebuggerHostTarget.TargetItem");

                var bytes = File.ReadAllBytes(file);
                var addresses = Enumerable.Range(1, bytes.Length / 8 - 1).Select(i => BitConverter.ToInt64(bytes, i * 8));
                Assert.Equal(DebuggerHostTests.ItemCount, addresses.Distinct().Count());
            }
            finally
            {
                DebuggerHostTests.Stop(target);
            }
        }

        [Fact]
        public void AFailureOfDebuggerHostIsReported()
        {
            using (var notDotNet = Process.Start(new ProcessStartInfo("sleep", "120") {UseShellExecute = false}))
            {
                try
                {
                    var error = Assert.Throws<InvalidOperationException>(() => DebuggerHostLauncher.Launch(notDotNet.Id, "System.String"));
                    Assert.Equal("An error occurred while trying to visualize instances.", error.Message);
                }
                finally
                {
                    notDotNet.Kill();
                }
            }
        }
    }
}

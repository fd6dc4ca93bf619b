using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SolvaVex.Tests.UninstallWatcher
{
    [Collection("UninstallWatcher")] // a watcher quits when another one runs
    public class UninstallWatcherTests
    {
        private static Process StartWatcher(string arguments, string browser)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UninstallWatcher.exe");
            var info = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["BROWSER"] = browser;
            return Process.Start(info);
        }

        [Fact]
        public void OpensFeedbackPageWhenTheExtensionAssemblyIsDeleted()
        {
            var root = Path.Combine(Path.GetTempPath(), "uw-" + Guid.NewGuid().ToString("N"));
            var assembly = Path.Combine(root, "1.0", "X.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(assembly));
            File.WriteAllText(assembly, "");
            var opened = Path.Combine(root, "opened.txt");
            var recorder = Path.Combine(root, "browser.sh");
            File.WriteAllText(recorder, "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            Process.Start("chmod", "+x " + recorder).WaitForExit();

            using (var watcher = StartWatcher($"\"{assembly}\"", recorder))
            {
                Thread.Sleep(2000);
                Assert.False(watcher.HasExited, watcher.HasExited ? watcher.StandardError.ReadToEnd() : "");
                File.Delete(assembly);
                Assert.True(watcher.WaitForExit(20000), "the watcher did not notice the deletion");
                Assert.Equal(0, watcher.ExitCode);
            }

            // the watcher does not wait for xdg-open, which runs the recorder after the watcher may have exited
            for (var waited = 0; !File.Exists(opened) && waited < 20000; waited += 100) Thread.Sleep(100);
            Assert.Contains("https://vendor.example/uninstall", File.ReadAllText(opened));
        }

        [Fact]
        public void FailsWithoutAnAssemblyPath()
        {
            using (var watcher = StartWatcher("", "true"))
            {
                var error = watcher.StandardError.ReadToEnd();
                Assert.True(watcher.WaitForExit(20000));
                Assert.NotEqual(0, watcher.ExitCode);
                Assert.Contains("ArgumentNullException", error);
            }
        }
    }
}

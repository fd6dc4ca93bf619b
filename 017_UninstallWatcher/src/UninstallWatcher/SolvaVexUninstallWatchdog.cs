/*
 * Watches the folder two levels above the given assembly and opens a feedback page once that
 * assembly file is gone. Start returns at once if another process with the same name is running.
 * It opens the page right away if the file is already gone, and otherwise polls every second for
 * up to ten minutes. A FileSystemWatcher adjusts a counter: rename and delete events raise it, and
 * create events lower it. The removal check runs only while the counter is positive and no
 * installer process is alive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SolvaVex.UninstallWatcher
{
    internal class SolvaVexUninstallWatchdog
    {
        private const string VsixInstallerProcessName = "VSIXInstaller";
        private const string UninstallFeedbackUrl = "https://vendor.example/uninstall";

        private FileSystemWatcher _fileSystemWatcher;
        private readonly TimeSpan _watchInterval = TimeSpan.FromSeconds(1);
        private readonly TimeSpan _timeout = TimeSpan.FromMinutes(10);
        private readonly string _assemblyPath;
        private readonly string _assemblyFileName;
        private readonly string _extensionRootPath;
        private int _uninstallationCheckRequestCount;
        private DateTime _processStart;

        internal SolvaVexUninstallWatchdog(string assemblyPath)
        {
            _assemblyPath = assemblyPath;
            _assemblyFileName = Path.GetFileName(_assemblyPath);
            // For a path like root/bin/x.dll this yields root, which is the folder both watched
            // and searched.
            _extensionRootPath = Path.GetDirectoryName(Path.GetDirectoryName(_assemblyPath));
        }

        internal void Start()
        {
            if (AnotherWatcherIsAlreadyRunning())
            {
                return;
            }

            if (IsSolvaVexRemoved())
            {
                NavigateTo(UninstallFeedbackUrl);
                return;
            }

            StartInternal();
        }

        private bool AnotherWatcherIsAlreadyRunning()
        {
            // The current process matches its own name, so more than one match means a second
            // instance is running.
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1;
        }

        private void StartInternal()
        {
            _processStart = DateTime.Now;

            RunFileSystemWatch();

            while (!IsTimeoutExpired())
            {
                if (ToCheckSolvaVexDeletion() && IsSolvaVexRemoved())
                {
                    NavigateTo(UninstallFeedbackUrl);
                    return;
                }

                Thread.Sleep(_watchInterval);
            }
        }

        private void RunFileSystemWatch()
        {
            if (File.Exists(_assemblyPath))
            {
                _fileSystemWatcher = new FileSystemWatcher
                {
                    IncludeSubdirectories = true,
                    Path = _extensionRootPath,
                    Filter = _assemblyFileName
                };

                _fileSystemWatcher.Renamed += (sender, args) => MarkCheckRequest(status: true);
                _fileSystemWatcher.Deleted += (sender, args) => MarkCheckRequest(status: true);
                // A delete followed by a create of the file nets zero, so the pair triggers no
                // removal check.
                _fileSystemWatcher.Created += (sender, args) => MarkCheckRequest(status: false);
                _fileSystemWatcher.EnableRaisingEvents = true;
            }
        }

        private void MarkCheckRequest(bool status)
        {
            _uninstallationCheckRequestCount += status ? 1 : -1;
        }

        private bool IsTimeoutExpired()
        {
            // The timeout expires only once now passes start plus ten minutes, so equal ticks
            // still count as unexpired.
            var ticks1 = (_processStart.Ticks + _timeout.Ticks);
            var ticks2 = DateTime.Now.Ticks;
            return ticks1 < ticks2;
        }

        private bool ToCheckSolvaVexDeletion()
        {
            // Removal is checked only after the installer process has exited.
            return _uninstallationCheckRequestCount > 0 && !IsProcessExists(VsixInstallerProcessName);
        }

        private bool IsSolvaVexRemoved()
        {
            // A missing root, or a root with no copy of the assembly file at any depth, both count
            // as removed.
            return !Directory.Exists(_extensionRootPath)
                || Directory.GetFiles(_extensionRootPath, _assemblyFileName, SearchOption.AllDirectories).Length == 0;
        }

        private bool IsProcessExists(string processName)
        {
            return Process.GetProcessesByName(processName).Length != 0;
        }

        private void NavigateTo(string url)
        {
            // If Process.Start cannot open the URL directly, xdg-open is tried instead.
            try { Process.Start(url); }
            catch (System.ComponentModel.Win32Exception) { Process.Start("xdg-open", url); }
        }
    }
}

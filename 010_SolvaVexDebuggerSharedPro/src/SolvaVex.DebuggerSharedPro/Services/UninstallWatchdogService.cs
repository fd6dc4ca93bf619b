/*
 * At start, copies a watchdog executable from this assembly's folder to a fixed watchdog path and
 * subscribes to the host's BeginShutdown event. When shutdown begins, it launches that copy as a
 * hidden process, passing this assembly's path as the argument. The path is stored in
 * _assemblyPath during preparation and read again at shutdown. Failures in preparing, copying and
 * launching are logged and never rethrown, so neither startup nor shutdown is interrupted.
 */
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SolvaVex.DebuggerSharedPro.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UninstallWatchdogService : IStartable
    {

        /// <summary>
        /// Full path of the executing assembly file; set first in PrepareEnvironmentImpl so later
        /// failures there still leave it filled.
        /// </summary>
        private string _assemblyPath;

        public void Start()
        {
            PrepareEnvironment();
            // The handler is attached even when preparation failed, so shutdown still tries
            // whatever copy already sits at the watchdog path.
            VisualStudioEvents.BeginShutdown += VisualStudioEvents_BeginShutdown;
        }

        private void PrepareEnvironment()
        {
            try
            {
                PrepareEnvironmentImpl();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Could not prepare the environment for the uninstall watchdog service", e);
            }
        }

        private void PrepareEnvironmentImpl()
        {
            _assemblyPath = Assembly.GetExecutingAssembly().Location;
            // Ensures the copy below has a destination folder; this is a no-op if the folder
            // exists.
            Directory.CreateDirectory(Consts.UninstallWatchdogPath);

            string executableSource = Path.Combine(
               Directory
               .GetParent(_assemblyPath)
               .FullName, Consts.UninstallWatchdogExecutableName);

            try
            {
                // Overwrite is true, so an existing copy at the destination is replaced.
                File.Copy(executableSource, Consts.UninstallWatchdogExecutablePath, true);
            }
            catch (IOException e)
            {
                // Only IOException is caught here, so the info log below still runs; other
                // exceptions reach PrepareEnvironment's catch.
                Logger.SolvaVex.Warn("Could not copy the uninstall watchdog to the temp path. tried to copy from " + executableSource + " to " + Consts.UninstallWatchdogExecutablePath, e);
            }

            Logger.SolvaVex.Info("Preparations of the Uninstall Watchdog are all set. watchdog temp path = " + Consts.UninstallWatchdogExecutablePath + ", assembly path = " + _assemblyPath);
        }

        private void VisualStudioEvents_BeginShutdown(object sender, EventArgs e)
        {

            try
            {
                SpawnUninstallWatchdogProcess();
            }
            catch (Exception ex)
            {
                Logger.SolvaVex.Error("Failed to launch the uninstall watchdog", ex);
            }
        }

        private void SpawnUninstallWatchdogProcess()
        {
            // Starts the copied executable, not the one beside the assembly, with no window and
            // with its working directory set to the copy's folder.
            Process.Start(new ProcessStartInfo(
                Consts.UninstallWatchdogExecutablePath,
                _assemblyPath.WrapWithQuotationMarks())
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Directory.GetParent(Consts.UninstallWatchdogExecutablePath).FullName,
            });
        }

        public bool CanWaitForIdle => true;
    }
}

/*
 * Adds a debug-menu command that writes a full minidump of the process being debugged and then
 * starts the current host executable again, passing the quoted dump path as its argument. The dump
 * is written to a "Dumps" folder under the user's Personal folder, with a name built from the
 * process file name, its PID and a timestamp. The command is shown all the time but enabled only
 * while the debugger is in break mode.
 */
using EnvDTE80;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.IO;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Shell;
using SolvaVex.Infrastructure.Common.Extensions;
using DteProcess = EnvDTE.Process;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.Factory;

namespace SolvaVex.DebuggerSharedPro.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateDumpFile : MenuCommandBuilderBase
    {
        [ImportingConstructor]
        public CreateDumpFile(IAboutWindowPresenter aboutWindowPresenter)
            : base(aboutWindowPresenter)
        {
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // Telemetry is recorded before the dump is written. The process started here is the
            // current process's first module, with the dump path surrounded by quotes so that
            // spaces survive as one argument.
            yield return GetEnabledOnlyInDebugMenuItem(SolvaVexCommands.CreateDumpFile, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.ShowCreateDumpWindow, SolvaVexContext.Visualizer);
                var path = CreateDump();
                System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().Modules[0].FileName, path.SurroundWithQuotes());
            });
        }

        /// <summary>
        /// Builds the target path and writes the dump synchronously, returning the path it wrote
        /// to.
        /// </summary>
        private static string CreateDump()
        {
            var process = VisualStudioServices.DteDebugger.CurrentProcess;


            // Path.GetFileName keeps only the last part of the process Name. For example, a
            // process Foo.exe with ID 1234 gives "Foo.exe_PID_1234_" followed by the time in
            // yyyy-MM-dd--HH-mm-ss form, so dumps taken in different seconds get different names.
            var fileName = string.Format("{0}_PID_{1}_{2}.dmp", Path.GetFileName(process.Name), process.ProcessID,
                DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss"));

            var dumpsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Dumps");
            var dumpPath = Path.Combine(dumpsDirectory, fileName);

            // Creates the Dumps folder on first use so that WriteMinidump has a directory to write
            // into.
            if (!Directory.Exists(dumpsDirectory))
            {
                Directory.CreateDirectory(dumpsDirectory);
            }

            VisualStudioServices.DteDebugger.WriteMinidump(dumpPath, dbgMinidumpOption.dbgMinidumpFull);
            return dumpPath;
        }

        /// <summary>
        /// Overrides the base query status: the command is always visible and enabled only in break
        /// mode.
        /// </summary>
        protected override void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var button = sender as OleMenuCommand;
            if (button != null)
            {
                button.Enabled = VisualStudioServices.DteDebugger.CurrentMode == EnvDTE.dbgDebugMode.dbgBreakMode;
                button.Visible = true;
            }
        }
    }
}

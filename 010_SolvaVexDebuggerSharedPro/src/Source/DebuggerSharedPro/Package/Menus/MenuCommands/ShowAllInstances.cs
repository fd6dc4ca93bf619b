/*
 * Adds a debug-menu command, shown only for C# projects, that records telemetry and opens the
 * show-all-instances window through ShowAllInstancesService. Whether the command is enabled
 * depends on DebugController: it stays visible but is enabled only while GetUpdatedParseData
 * returns a value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using Microsoft.VisualStudio.Shell;
using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowAllInstances : MenuCommandBuilderBase
    {
        private readonly DebugController _debugController;
        private readonly ShowAllInstancesService _showAllInstancesService;

        [ImportingConstructor]
        public ShowAllInstances(DebugController debugController, ShowAllInstancesService showAllInstancesService, IAboutWindowPresenter aboutWindowPresenter, IRoslynServices roslynServices)
            : base(aboutWindowPresenter)
        {
            try
            {
                // Set before the fields are stored, so the C# project restriction holds even if a
                // later assignment fails.
                VisibleOnlyOnCSharpProject = true;

                _debugController = debugController;
                _showAllInstancesService = showAllInstancesService;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.High);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return GetEnabledOnlyInDebugMenuItem(SolvaVexCommands.ShowAllInstances, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.ShowAllInstancesWindow, SolvaVexContext.Visualizer);
                // Opens the window with an empty string as its argument.
                _showAllInstancesService.Show(string.Empty);
            });
        }

        /// <summary>
        /// Replaces the base debug-mode check. Enablement comes from whether the debug controller
        /// currently has parse data, and each status query calls GetUpdatedParseData again.
        /// </summary>
        protected override void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var button = sender as OleMenuCommand;
            if (button != null)
            {
                button.Enabled = _debugController.GetUpdatedParseData() != null;
                button.Visible = true;
            }
        }

    }
}

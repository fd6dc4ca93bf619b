/*
 * Adds one trial-protected menu command that records telemetry and opens the exceptions viewer
 * through the injected ExceptionsVisualizerEngine. The engine is received once through MEF
 * constructor injection, and the command is built lazily when GetMenuItems is enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ExceptionVisualizer : MenuCommandBuilderBase
    {
        private readonly ExceptionsVisualizerEngine _exceptionsVisualizerEngine;

        [ImportingConstructor]
        public ExceptionVisualizer(ExceptionsVisualizerEngine exceptionsVisualizerEngine, IAboutWindowPresenter aboutWindowPresenter)
            : base(aboutWindowPresenter)
        {
            try
            {

                _exceptionsVisualizerEngine = exceptionsVisualizerEngine;
            }
            catch (Exception ex)
            {
                // A failure during construction is logged without showing UI and is not rethrown.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.High);
            }
        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The lambda reads _exceptionsVisualizerEngine when the command is clicked, not when
            // the command is built.
            yield return GetTrialProtectedMenuItem(SolvaVexCommands.ExceptionsViewer, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.ShowExceptionsWindow, SolvaVexContext.Visualizer);
                _exceptionsVisualizerEngine.Show();
            });
      
        }

    }


}

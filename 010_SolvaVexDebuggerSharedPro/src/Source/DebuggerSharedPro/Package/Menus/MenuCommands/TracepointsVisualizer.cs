/*
 * Adds one trial-protected menu command, shown only for C# projects, that records telemetry and
 * opens the tracepoints viewer through the injected TracepointsVisualizerEngine. The engine comes
 * from MEF constructor injection, and any constructor failure is logged without showing UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Package.Menus.MenuCommands
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TracepointsVisualizer : MenuCommandBuilderBase
    {
        private readonly TracepointsVisualizerEngine _tracepointsVisualizerEngine;

        [ImportingConstructor]
        public TracepointsVisualizer(TracepointsVisualizerEngine tracepointsVisualizerEngine, IAboutWindowPresenter aboutWindowPresenter)
            : base(aboutWindowPresenter)
        {
            try
            {
                // Restricts the command to C# projects; the base class reads this flag.
                VisibleOnlyOnCSharpProject = true;
                _tracepointsVisualizerEngine = tracepointsVisualizerEngine;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.High);
            }

        }

        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            // The engine is read when the command is clicked, so the lambda uses whatever the
            // constructor stored.
            yield return GetTrialProtectedMenuItem(SolvaVexCommands.TracepointsViewer, () =>
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.ShowTracePointWindow, SolvaVexContext.Visualizer);
                _tracepointsVisualizerEngine.Show();
            });
        }
    }
}

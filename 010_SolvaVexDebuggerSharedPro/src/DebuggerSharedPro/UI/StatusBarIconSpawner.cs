/*
 * Adds the trace-message indicator to the Visual Studio status bar at startup. Start walks the
 * main window's visual tree breadth-first and creates a UI Automation peer for each element. It
 * takes the first element whose control type is StatusBar, then its nearest DockPanel ancestor.
 * The indicator is inserted there with the shared StatusBarIndicatorViewModel as its DataContext.
 * If no such panel is found, the failure is logged and nothing is added.
 */
namespace SolvaVex.DebuggerSharedPro.UI
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Helpers;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.UI.VsAdaptations;
    using SolvaVex.Infrastructure.Common.Services;
    using SolvaVex.Infrastructure.Common.UI.Utils;

    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StatusBarIconSpawner:IStartable
    {
        private readonly StatusBarIndicatorViewModel _viewModel;

        [ImportingConstructor]
        public StatusBarIconSpawner(StatusBarIndicatorViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",e,WarnOrErrorLevel.Red);
            }
        }

        public void Start()
        {
            var statusbar = FindStatusBar();

            if (statusbar == null)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to find Visual Studio's status bar");
                return;
            }

            InjectIndicator(statusbar);
        }

        /// <summary>
        /// Returns false, unlike StatusBarIndicatorViewModel, which returns true.
        /// </summary>
        public bool CanWaitForIdle => false;
        
        private void InjectIndicator(DockPanel statusbar)
        {
            var indicator = new StatusBarIndicator {DataContext = _viewModel};
            DockPanel.SetDock(indicator,Dock.Right);
            // Inserting at index 0 with Dock.Right gives the indicator the rightmost slot, because
            // DockPanel lays out children in order. It also keeps the indicator from being the
            // last child, which a DockPanel with LastChildFill would stretch.
            statusbar.Children.Insert(0,indicator);
        }

        private static DockPanel FindStatusBar()
        {
            var statusbar = Application.Current.MainWindow
                .GetBreadthFirstEnumerable<UIElement>(
                    1,
                    t => t.FindVisualChildren<UIElement>(true),
                    200000,
                    200000)
                .Select(n => n.Node)
                .Select(n => new { Node = n, AutomationPeer = UIElementAutomationPeer.CreatePeerForElement(n)})
                .FirstOrDefault(n => n.AutomationPeer != null && n.AutomationPeer.GetAutomationControlType() ==
                                AutomationControlType.StatusBar);
            

            // Yields null when no status bar is found or when it has no DockPanel ancestor; Start
            // treats null as failure.
            return statusbar?.Node.TryFindParent<DockPanel>();
        }
    }
}

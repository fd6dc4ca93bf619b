/*
 * Shows a progress window for a serialization operation on its own WPF UI thread, or hands a newer
 * operation to the window that is already open. The first call reads the main window handle and
 * the active window's center on the calling thread, then starts a background STA thread that
 * builds the window and runs a dispatcher loop until shut down. `CloseWindow` signals the shared
 * event, asks the window to close, and clears `_window` so the next call opens a new window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI;
using Thread = System.Threading.Thread;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class FetchProgressWindowController
    {
        private FetchProgressWindow _window;
        /// <summary>
        /// Given to each window it creates and set by `CloseWindow`. Being auto-reset, one `Set` is
        /// consumed by a single wait.
        /// </summary>
        private readonly AutoResetEvent _windowShouldBeClosedEvent = new AutoResetEvent(false);

        public void ShowOrUpdateProgressWindow(SerializeObjectGraphOperation operation)
        {
            // An open window only has its operation replaced, so repeated calls never start more
            // than one UI thread while `_window` is set.
            if (_window != null)
            {
                _window.CurrentOperation = operation;
            }
            else
            {
                // Both values are read here on the calling thread, so the new thread gets only a
                // plain handle and a point.
                IntPtr mainWindowHandle = (IntPtr)VisualStudioServices.Dte.Application.MainWindow.HWnd;
                Point ownerCenter = GetCenterOfWatchWindow();
                StartAnotherUIThread(() => { ShowOrUpdateProgressWindow(operation, ownerCenter, mainWindowHandle); });
            }
        }

        private static Point GetCenterOfWatchWindow()
        {
            var win = SolvaVexWindowBase.ActiveSolvaVexWindow;
            // Falls back to (0,0) when no window is active.
            return win?.GetCenter() ?? new Point(0,0);
        }

        private void StartAnotherUIThread(ThreadStart threadFunc)
        {
            var thread = new Thread(threadFunc);
            // WPF windows need an STA thread. As a background thread, it does not keep the process
            // alive on exit.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void ShowOrUpdateProgressWindow(SerializeObjectGraphOperation operation, Point centerPosition,
            IntPtr owner)
        {
            try
            {
                _window = new FetchProgressWindow(operation, centerPosition, _windowShouldBeClosedEvent);
                // The owner is set before `Show` so the progress window opens owned by the main
                // window.
                new WindowInteropHelper(_window).Owner = owner;
                _window.Show();
                // Blocks this thread, pumping its messages, until its dispatcher is shut down.
                // Anything thrown here is logged instead of ending the process.
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Exception caused 2nd UI thread to abort.", ex);
            }
        }

        public void CloseWindow()
        {
            // The event is signalled before `CloseWindowIfRequested`, so the window can already
            // see the close request.
            _windowShouldBeClosedEvent.Set();
            if (_window != null)
            {
                Logger.SolvaVex.Info("Closing Fetch Progress window.");
                _window.CloseWindowIfRequested();
                _window = null;
            }
        }
    }
}

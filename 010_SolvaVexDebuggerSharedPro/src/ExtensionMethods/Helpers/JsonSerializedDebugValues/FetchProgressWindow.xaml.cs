/*
 * Code-behind for a progress window shown while a SerializeObjectGraphOperation runs. The window
 * shows the operation's current message or the property being inspected, and offers Cancel and
 * Skip. A shared AutoResetEvent lets other code request closing: Show checks it first, so a window
 * already asked to close is never displayed. Each property message restarts a two-second timer,
 * and if it ticks before the next property arrives, the skip prompt becomes visible. Showing an
 * ordinary message or clicking Skip hides the prompt again. Closing the window shuts down its
 * Dispatcher, which ends that dispatcher's message loop.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// Interaction logic for FetchProgressWindow.xaml
    /// </summary>
    public partial class FetchProgressWindow : SolvaVexWindowBase
    {
        private readonly Point _centerPosition;
        private readonly AutoResetEvent _windowShouldBeClosedEvent;
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that created it, which is the
        /// window's thread.
        /// </summary>
        private readonly DispatcherTimer _skipNotificationTimer;
        // ReSharper disable once InconsistentNaming
        private static readonly Point EmptyPoint = new Point();
        private static readonly TimeSpan _notificationDelay = TimeSpan.FromSeconds(2);
        public SerializeObjectGraphOperation CurrentOperation { get; set; }

        public FetchProgressWindow(SerializeObjectGraphOperation operation, Point centerPosition, AutoResetEvent windowShouldBeClosedEvent)
        {
	        CurrentOperation = operation;
            _centerPosition = centerPosition;
            _windowShouldBeClosedEvent = windowShouldBeClosedEvent;
            _skipNotificationTimer = new DispatcherTimer {Interval = _notificationDelay};
            _skipNotificationTimer.Tick += ShowSkipNotification;
            InitializeComponent();
        }

        /// <summary>
        /// Hides the prompt and restarts the countdown, so the delay always measures time spent on
        /// the current property.
        /// </summary>
        private void OnCurrentPropertyChanged()
        {
            HideSkipNotification();
            _skipNotificationTimer.Start();
        }

        private void HideSkipNotification()
        {
            // Visibility is changed through BeginInvoke so the method works from whichever thread
            // raises the operation's message event.
            Dispatcher.BeginInvoke(new Action(() => SkipBorder.Visibility = Visibility.Hidden));
            _skipNotificationTimer.Stop();
        }

        private void ShowSkipNotification(object sender, EventArgs e)
        {
            // Stopped on the first tick so the prompt appears once per property instead of every
            // two seconds.
            _skipNotificationTimer.Stop();
            Dispatcher.BeginInvoke(new Action(() => SkipBorder.Visibility = Visibility.Visible));
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
	            // If Cancel throws, the button stays enabled and the exception is only logged; on
	            // success the button is disabled, which blocks a second cancel.
	            CurrentOperation.Cancel();
                CancelButton.IsEnabled = false;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void FetchProgressWindow_OnSourceInitialized(object sender, EventArgs e)
        {
            try
            {
                NativeMethods.RemoveAllControlButtons(this);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        /// <summary>
        /// Hides Window.Show rather than overriding it, so a call through a Window reference skips
        /// the close check and the subscription.
        /// </summary>
        public void Show()
        {
            if (CloseWindowIfRequested())
            {
                Logger.SolvaVex.Info("Operation was finished before Fetch Progress window had time to show itself.");
                return;
            }

	        // Subscribes only after the close check, so a window closed early never handles
	        // messages.
	        CurrentOperation.CurrentMessageChanged += (sender, args) =>HandleNewMessageReceivedFromDebuggee();
            base.Show();
        }

        private void HandleNewMessageReceivedFromDebuggee()
        {
            // Reads the operation's current message when the event is handled, not a copy captured
            // when it was raised.
            var info = CurrentOperation.CurrentMessage;

            // Property messages restart the skip timer. Any other message goes to ShowMessage,
            // which hides the prompt.
            if (info.IsProperty)
            {
                OnCurrentPropertyChanged();
                Dispatcher.BeginInvoke(new Action(() => ShowPropertyName(info.MessageBody)));
                return;
            }

            Dispatcher.BeginInvoke(new Action(() => ShowMessage(info.MessageBody)));
        }

        private void ShowMessage(string messageText)
        {
            HideSkipNotification();
            CaptionTextControl.Content =
                new RichText(new RichTextFragment(messageText, FontWeights.Bold));
        }

        private void ShowPropertyName(string propertyName)
        {
            CaptionTextControl.Content =
                new RichText(new RichTextFragment("Inspecting: ", FontWeights.Bold), propertyName);
        }

        private void FetchProgressWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            VsMouseCursorResponsiveNativeWindow.OverrideWmSetCursor(new WindowInteropHelper(this).Handle);
            try
            {
	            // (0,0) serves as "no position given", so a requested center of exactly (0,0)
	            // leaves the window where it opened.
	            if (_centerPosition != EmptyPoint)
		            this.CenterWindowAroundPoint(_centerPosition);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        public bool CloseWindowIfRequested()
        {
            // WaitOne(0) polls without blocking. On an AutoResetEvent a true result also resets
            // the event, so each signal is consumed by one check.
            var result = _windowShouldBeClosedEvent.WaitOne(0);
            if (result)
            {
                // Invoke waits until Close has run on the window's dispatcher.
                Dispatcher.Invoke(Close);
            }
            return result;
        }

        private void FetchProgressWindow_OnClosed(object sender, EventArgs e)
        {
            try
            {
                Dispatcher.InvokeShutdown();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in FetchProgressWindow_OnClosed", exception, WarnOrErrorLevel.Error);
            }
        }

        private void Skip_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The prompt stays hidden until the next property message restarts the timer.
                CurrentOperation.SkipCurrentProperty();
                HideSkipNotification();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in Skip_OnClick", exception, WarnOrErrorLevel.Error);
            }
        }
    }
}

/*
 * Shows one static data tip window at a time, plus two helper windows placed beside it.
 * TryShowDataTip closes any previous tip, builds a new window of the requested type at the given
 * screen point, and clears the static Window reference when that window closes. Class-wide key
 * handlers dim and disable the tip while Ctrl is held. After the tip appears, a LINQ
 * discoverability window may follow half a second later, unless a stored "should not show again"
 * entry or an open partial-results window blocks it. Both helper windows are closed when the
 * fluent part state turns inactive, through a handler attached once.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Discoverability;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Utils;
using Point = System.Windows.Point;

namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    public static class PartDataTipService
    {
        private static DiscoverabilityWindow _linqDiscoverabilityWindow;
        /// <summary>
        /// Set after the ActiveStateChanged handler is attached, so repeated calls to show helper
        /// windows do not stack duplicate handlers.
        /// </summary>
        private static bool _registeredToFluentPartDeactivateEvent;
        /// <summary>
        /// Lazy, so the component model is queried on first use rather than inside the static
        /// constructor.
        /// </summary>
        private static readonly Lazy<IFluentPartState> _fluentPartState;
        private static DiscoverabilityWindow _iqueryablePartialResultsWindow;

        static PartDataTipService()
        {
            _registeredToFluentPartDeactivateEvent = false;
            _fluentPartState = new Lazy<IFluentPartState>(()=> VisualStudioServices.ComponentModel.GetService<IFluentPartState>());
            //When the tooltip is open, we will catch the key and ignore it
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyUpEvent, new KeyEventHandler(KeyUpHandler), true);
            // The final true means both handlers also run for key events another handler has
            // already marked handled; they are registered for every Window in the application, not
            // just the tip.
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyDownEvent, new KeyEventHandler(KeyDownHandler), true);
        }

        public static PartDataTipWindow Window { get; private set; }

        /// <summary>
        ///     Gets or sets avoids the showing data tip.
        /// </summary>
        public static bool AvoidShowingDataTip { get; set; }

        /// <summary>
        /// On Ctrl down the tip is dimmed and disabled, and the event is marked handled. This is
        /// skipped while a text box or editor inside the tip has focus, so Ctrl combinations keep
        /// reaching that field.
        /// </summary>
        private static void KeyDownHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (Window == null || IsFocusedElementEditable)
                    return;

                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    Window.ReduceOpacity();
                    Window.IsWindowEnabled = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Off the tip's dispatcher thread this returns true, which makes KeyDownHandler return
        /// early instead of touching the window across threads. An exception counts as not
        /// editable, so Ctrl still dims the tip.
        /// </summary>
        private static bool IsFocusedElementEditable
        {
            get {
                try
                {
                    if (Window.Dispatcher != null && !Window.Dispatcher.CheckAccess())
                        return true;

                    var elementInFocus = FocusManager.GetFocusedElement(Window);
                    return (elementInFocus is System.Windows.Controls.TextBox) || (VisualTreeHelpers.TryFindTopParent<System.Windows.Controls.TextBox>(elementInFocus) != null) || VisualTreeHelpers.TryFindTopParent<Editor>(elementInFocus) != null;
                }
                catch (Exception ex)
                {
                    global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogException(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike key down, this has no focus check, so releasing Ctrl always restores opacity and
        /// enabled state on an open tip.
        /// </summary>
        private static void KeyUpHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (Window == null)
                    return;

                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    Window.SetOriginalLevelOpacity();
                    Window.IsWindowEnabled = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// A new tip may replace the current one only if none exists, it is not loaded, or it
        /// reports that it may be closed by the mouse. AvoidShowingDataTip overrides all of these.
        /// </summary>
        private static bool ShouldReopenDataTip()
        {
            if (AvoidShowingDataTip)
            {
                return false;
            }
            return Window == null || !Window.IsLoaded || Window.IsEligibleToBeClosedOnMouse();
        }

        /// <summary>
        /// The variable is declared before the lambda is assigned, so the handler can unsubscribe
        /// itself. Positioning therefore runs only on the first Loaded event.
        /// </summary>
        private static void AddMovePositionHandler(DiscoverabilityWindow window)
        {
            RoutedEventHandler applyPositionCallback = null;
            applyPositionCallback = delegate (object s, RoutedEventArgs e)
            {
                MovePositionNearDataTip(window);
                window.Loaded -= applyPositionCallback;
            };
            window.Loaded += applyPositionCallback;
        }

        public static void CloseDataTipIfOpen()
        {
            if (Window != null)
            {
                if (Window.IsLoaded)
                {
                    Window.Close();
                    // AvoidShowingDataTip is reset only when a loaded window was actually closed;
                    // an unloaded reference is simply dropped.
                    AvoidShowingDataTip = false;
                }
                Window = null;
            }
        }

        /// <summary>
        /// Returns false and leaves the current tip untouched when ShouldReopenDataTip refuses.
        /// Otherwise it returns true, or throws after closing the new window if showing it failed.
        /// </summary>
        public static bool TryShowDataTip<T>(ObservableObject viewModel, int auraSize, Point windowPositionInNativeCoordinates, Func<bool> allowClosing, Func<Key, bool> handleKeyPressed, Action onClosed, IThemingManager themingManager) where T : PartDataTipWindow, new()
        {
            if (!ShouldReopenDataTip())
            {
                return false;
            }
            CloseDataTipIfOpen();
            Logger.SolvaVex.InfoFormat("About to show data tip. Mouse position X: {0} Y: {1}", new object[]
            {
                windowPositionInNativeCoordinates.X,
                windowPositionInNativeCoordinates.Y
            });
            // The native point is converted by WpfUtils before being assigned to Top and Left,
            // which take WPF coordinates.
            var windowPositionInWpfCoordinates = WpfUtils.ConvertFromPhysicalToWpfCoordinate(windowPositionInNativeCoordinates);
            try
            {
                T t = new T();
                t.Top = windowPositionInWpfCoordinates.Y;
                t.Left = windowPositionInWpfCoordinates.X;
                t.CallerAllowsClosing = allowClosing;
                t.AuraSize = auraSize;
                t.HandleKeyPressed = handleKeyPressed;
                Window = t;
                // Subscribed before the handler that clears Window, so onClosed runs while Window
                // still refers to the closing tip.
                Window.Closed += delegate (object sender, EventArgs args)
                {
                    onClosed.Invoke();
                };
                Window.Closed += new EventHandler(delegate (object sender, EventArgs args)
                {
                    Window = null;
                });
                Window.DataContext = viewModel;
                Window.Show();
                // This is async void and returns at its first await, so the tip is fully shown
                // before any discoverability window appears.
                ShowLinqDiscoverabilityWindow(themingManager);
            }
            catch (Exception e)
            {
                // Closing here drops the half-built window so Window does not keep a reference to
                // it when the exception propagates.
                CloseDataTipIfOpen();
                throw;
            }
            // Show can complete while the window flags an internal error; that case is turned into
            // an exception rather than a true result.
            if (Window.IsErrorOccured)
            {
                CloseDataTipIfOpen();
                throw new ApplicationException("Failed to show data tip window");
            }
            return true;
        }

        private static void MovePositionNearDataTip(DiscoverabilityWindow window)
        {
            // Both windows must be loaded, or there is no size to position against; in that case
            // nothing moves.
            if (window == null || !window.IsLoaded)
                return;

            if (Window == null || !Window.IsLoaded)
                return;

            window.PositionWindowRelativeToOtherWindow(Window);
        }

        private static async void ShowLinqDiscoverabilityWindow(IThemingManager themingManager)
        {
            if (!ShouldLinqDiscoverabilityWindowBeShown())
                return;

            // The check repeats after the delay because, in the meantime, the partial-results
            // window may have opened or a "should not show again" entry may have been saved.
            await Task.Delay(500);

            if (!ShouldLinqDiscoverabilityWindowBeShown())
                return;

            RegisterToFluentPartDeactivateEventForClosingWindow();
            _linqDiscoverabilityWindow = new DiscoverabilityWindow();
            AddMovePositionHandler(_linqDiscoverabilityWindow);
            // The close callback lets the view model close its own window through
            // CloseLinqDiscoverabilityWindow, which also calls SaveShouldNotShowAgain.
            var linqDiscoverabilityViewModel = new LinqDataTipDiscoverabilityViewModel(CloseLinqDiscoverabilityWindow, themingManager);
            _linqDiscoverabilityWindow.DataContext = linqDiscoverabilityViewModel;
            _linqDiscoverabilityWindow.Show();
        }

        public static void ShowIQueryablePartialResultsWindow()
        {
            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
                return;
            if (IsShouldNotShowAgainPartialResultsWindow())
                return;

            // Closing the LINQ window first, together with the check in
            // ShouldLinqDiscoverabilityWindowBeShown, keeps both helper windows from being open at
            // once through these methods.
            CloseLinqDiscoverabilityWindow();
            _iqueryablePartialResultsWindow = new DiscoverabilityWindow();
            var iqueryablePartialResultsViewModel = new IQueryablePartialResultsViewModel(CloseIQueryablePartialResultsWindow);
            _iqueryablePartialResultsWindow.DataContext = iqueryablePartialResultsViewModel;
            AddMovePositionHandler(_iqueryablePartialResultsWindow);
            RegisterToFluentPartDeactivateEventForClosingWindow();
            _iqueryablePartialResultsWindow.Show();
        }

        private static bool ShouldLinqDiscoverabilityWindowBeShown()
        {
            if (_linqDiscoverabilityWindow != null && _linqDiscoverabilityWindow.IsLoaded)
                return false;
            if (IsShouldNotShowAgainDiscoverabilityWindow())
                return false;
            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
                return false;

            return true;
        }

        private static void CloseLinqDiscoverabilityWindow()
        {
            if (_linqDiscoverabilityWindow != null && _linqDiscoverabilityWindow.IsLoaded)
            {
                var vm = _linqDiscoverabilityWindow.DataContext as DiscoverabilityViewModelBase;
                _linqDiscoverabilityWindow.Close();
                // Called after Close for every close through this method, including the deactivate
                // handler below. It assumes the DataContext is a DiscoverabilityViewModelBase.
                vm.SaveShouldNotShowAgain();
            }
        }

        private static void CloseIQueryablePartialResultsWindow()
        {
            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
            {
                var vm = _iqueryablePartialResultsWindow.DataContext as DiscoverabilityViewModelBase;
                _iqueryablePartialResultsWindow.Close();
                vm.SaveShouldNotShowAgain();
            }
        }

        private static void RegisterToFluentPartDeactivateEventForClosingWindow()
        {
            if (_registeredToFluentPartDeactivateEvent)
                return;
            if(_fluentPartState==null)
                return;
            // The handler closes both helper windows only when Active becomes false; activation
            // changes leave them open.
            _fluentPartState.Value.ActiveStateChanged += delegate (object s, EventArgs e)
            {
                if (!_fluentPartState.Value.Active)
                {
                    CloseLinqDiscoverabilityWindow();
                    CloseIQueryablePartialResultsWindow();
                }
            };
            _registeredToFluentPartDeactivateEvent = true;
        }

        private static bool IsShouldNotShowAgainDiscoverabilityWindow()
        {
            // TryGetValue leaves the out value false when the key is absent, so a view with no
            // stored entry is allowed to show.
            BugAidSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.TryGetValue(LinqDataTipDiscoverabilityViewModel.ViewName, out var shouldNotShowAgainDiscoverabilityWindow);
            return shouldNotShowAgainDiscoverabilityWindow;
        }

        private static bool IsShouldNotShowAgainPartialResultsWindow()
        {
            BugAidSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.TryGetValue(IQueryablePartialResultsViewModel.ViewName, out var shouldNotShowAgainPartialResultsWindow);
            return shouldNotShowAgainPartialResultsWindow;
        }
    }
}

/*
 * A data-tip window that closes itself once the user's attention leaves it. Mouse and keyboard
 * hooks, installed on load, watch input, and a window-message hook catches deactivation. Every
 * close goes through CloseDataTip on the dispatcher and can be held off by SuppressCloseDataTip,
 * an open context menu, another active product window, or the pointer staying inside an aura
 * around the bounds. Navigation keys are forwarded through HandleKeyPressed while the tree lacks
 * focus. The window also supports edge-drag resizing, after which it stops following content size,
 * and passes tree selections to whichever view model is its DataContext.
 */
using nint = System.IntPtr;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using Aga.Controls.Tree;
using DebuggerShared.Extension_Methods.EventArgs;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using MemoryMessagePipe;
using SolvaVex.DebuggerShared.Contracts;
using SolvaVex.DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using SolvaVex.DebuggerSharedPro.Commands.Common;
using SolvaVex.DebuggerSharedPro.Debugging.Diagnostics;
using SolvaVex.DebuggerSharedPro.Debugging.Discovery;
using SolvaVex.DebuggerSharedPro.Hud.Implementation;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip;
using SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip;
using SolvaVex.DebuggerSharedPro.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Visualizer.Predict.ArrayRow;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchList;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Common.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;
using LineSpacingTuple = System.Tuple<double, double>;
using SolvaVex.Infrastructure.Common;
using SolvaVex.DebuggerSharedPro.Visualizer.Pinned.Control;
using Xceed.Wpf.Toolkit.Primitives;
using Color = System.Windows.Media.Color;
using DebuggerShared.Hud;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Live;

namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    public class PartDataTipWindow : SolvaVexModelessWindow
    {

        /// <summary>
        /// Margin in WPF units added on each side of the window bounds when building
        /// _boundsWithAura; the pointer may wander inside it without closing the tip.
        /// </summary>
        protected internal int AuraSize;
        /// <summary>
        /// Receives navigation keys forwarded by the keyboard hook; its return value is ignored.
        /// </summary>
        protected internal Func<Key, bool> HandleKeyPressed;
        /// <summary>
        /// Invoked by every mouse-move eligibility check, so it must be assigned before the hooks
        /// are installed in Window_Loaded.
        /// </summary>
        protected internal Func<bool> CallerAllowsClosing;

        /// <summary>
        /// Static, so it applies to all tip windows at once. It blocks the wheel, click, move and
        /// deactivation closes, but the keyboard-hook and Escape paths call CloseDataTip directly
        /// and still close.
        /// </summary>
        public static bool SuppressCloseDataTip = false;

        /// <summary>
        /// Created here but installed only in Window_Loaded, and removed on closing or on an
        /// initialization error.
        /// </summary>
        private readonly SystemHook _mouseHook = new SystemHook(SolvaVex.Infrastructure.Common.Interop.Win32HookTypeEnum.Mouse);
        private readonly SystemHook _keyboardHook = new SystemHook(SolvaVex.Infrastructure.Common.Interop.Win32HookTypeEnum.Keyboard);
        private readonly DisposableBooleanFlag _listenToChanges = true;

        /// <summary>
        /// Cleared for good once the pointer enters the window; after that, moving away no longer
        /// closes it.
        /// </summary>
        private bool _closeWindowOnLoastFocus = true;
        private Rect _boundsWithAura;
        private WIN32POINT _lastPoint;
        private bool _hasManuallyResized;
        private Size _initialSize;
        private bool _isMenuOpen;
        private bool _initialized;
        private bool _searchPending;
        private bool _isClosing;
        /// <summary>
        /// Starts at construction time, so navigation keys in the first 80 ms are swallowed without
        /// being forwarded when the tree lacks focus.
        /// </summary>
        private DateTime _lastTimeKeyboardAffectedScrubbing = DateTime.Now;
        private bool _wasActivated;
        private bool _isResizing;
        private HorizontalDirection _horizontalDirection;
        private VerticalDirection _verticalDirection;
        private HashSet<Key> _controlKeys = new HashSet<Key>()
        {
            Key.LeftShift,
            Key.RightShift,
            Key.LeftAlt,
            Key.RightAlt,
            Key.LeftCtrl,
            Key.RightCtrl,
            Key.LWin,
            Key.RWin,
            Key.Left,
            Key.Right,
            Key.Up,
            Key.Down,
            Key.Delete,
            Key.Home
        };
        /// <summary>
        /// NaN means not yet captured. DataTipWindow_OnLayoutUpdated fills these on the first
        /// layout pass, and ResizeEnd later raises the two maximums.
        /// </summary>
        private double _originalMaxHeight = double.NaN;
        private double _originalMaxWidth = double.NaN;
        private double _optimalWidth = double.NaN;
        private double _optimalHeight = double.NaN;

        public static readonly DependencyProperty IsWindowEnabledProperty =
            DependencyProperty.Register("IsWindowEnabled", typeof(bool),
                typeof(PartDataTipWindow), new PropertyMetadata(false));

        public PartDataTipWindow()
        {
            try
            {
            ResizeBorderLength = 5.0;
            IsWindowEnabled = true;
            IsErrorOccured = false;

            MouseEnter += DataTipWindow_MouseEnter;

            _mouseHook.OnHookCallback += MouseHookCallback;
            _keyboardHook.OnHookCallback += KeyboardHookCallback;
            // handledEventsToo is true, so wheel and key events already handled by child controls
            // such as the tree still reach these handlers.
            AddHandler(MouseWheelEvent, new RoutedEventHandler(OnMouseWheelEvent), true);
            AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
            }
            catch (Exception)
            {
                // On failure the hooks are removed and IsErrorOccured is set before the exception
                // propagates.
                SetInitializationError();
                throw;            }
        }

        /// <summary>
        /// Must run before the window gets input or resizes, because the key, wheel, size and hook
        /// handlers dereference WatchControl.
        /// </summary>
        protected void InitControls(FluentGenericWatchControl watchControl, ReusablePinnedControl reusablePinnedControl)
        {
            WatchControl = watchControl;
            Keyboard.Focus(WatchControl.txtSearchBox);
            WatchControl.txtSearchBox.IsKeyboardFocusedChanged += txtSearchBox_IsKeyboardFocusedChanged;
            ReusablePinnedControl = reusablePinnedControl;
        }

        private void DataTipWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the window also activates it, which turns off the click-outside close and
            // makes later deactivation the closing trigger.
            _closeWindowOnLoastFocus = false;
            if (!IsActive)
            {
                Activate();
            }
        }
        protected override void AfterShow()
        {
            base.AfterShow();
            // Tree selections are ignored until this flag is set.
            _initialized = true;
        }

        public bool IsErrorOccured { get; private set; }
        public FluentGenericWatchControl WatchControl { get; private set; }
        public ReusablePinnedControl ReusablePinnedControl { get; private set; }

        public bool IsWindowEnabled
        {
            get { return (bool)GetValue(IsWindowEnabledProperty); }
            set { SetValue(IsWindowEnabledProperty, value); }
        }

        public double ResizeBorderLength { get; private set; }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is left alone while another product window is active. Otherwise the first
            // press leaves search mode and a later press closes the tip.
            if (e.Key == Key.Escape && !IsAnotherElviRioWindowActive())
            {
                if (WatchControl.IsInSearchMode)
                {
                    WatchControl.CancelSearchAndDifferencesFilter();
                }
                else
                {
                    CloseDataTip();
                }
            }
        }

        private void OnMouseWheelEvent(object sender, RoutedEventArgs e)
        {
            WatchControl.PutFocusInsideTree();
        }

        private void txtSearchBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the search box loses focus with no text and no manual resize has happened, the
            // minimum size pinned by Window_SizeChanged is released.
            if (!(bool)e.NewValue && WatchControl.txtSearchBox.Text.Length == 0 && !_hasManuallyResized)
            {
                MinHeight = 0; MinWidth = 0;
            }
        }

        private void SetInitializationError()
        {
            UnhookInputMessages();
            IsErrorOccured = true;
        }

        private void CloseDtaTipIfNotSuppressed()
        {
            if (SuppressCloseDataTip)
                return;

            CloseDataTip();
        }

        private void CloseDataTip()
        {
            // The close is queued on the dispatcher instead of running inside the calling hook or
            // message handler.
            Dispatcher.BeginInvoke(new Action(DispatcherCloseDataTip));
        }

        private void DispatcherCloseDataTip()
        {
            // _isClosing is set before Close so the deactivation that closing causes in WndProc
            // does not queue a second close.
            _isClosing = true;
            UnhookInputMessages();
            Close();
        }
        
        private void HookToInputMessages()
        {
            _keyboardHook.Hook();
            _mouseHook.Hook();
        }

        private void UnhookInputMessages()
        {
            _keyboardHook.Unhook();
            _mouseHook.Unhook();
        }

        private void KeyboardHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                // The hook's WParam carries the virtual-key code.
                var key = KeyInterop.KeyFromVirtualKey((int)hookProcArgs.WParam);
                if (key == Key.Down || key == Key.Up || key == Key.Left || key == Key.Right || key == Key.Prior
                    || key == Key.Next || key == Key.Home || key == Key.End)
                {
                    // Bit 30 of LParam is tested; the shift binds tighter than the & operator.
                    var wasKeyDown = ((long)hookProcArgs.LParam & 1 << 30) != 0;
                    var isEnoughTimePast = IsEnoughTimePastInOrderToUpdateOnKeyPressed();

                    // A key is forwarded only when that bit is set, the tree lacks keyboard focus,
                    // and more than 80 ms have passed. Throttled keys are still swallowed while
                    // the tree lacks focus; with focus in the tree they pass through to it.
                    if (wasKeyDown && !WatchControl._Tree.IsKeyboardFocusWithin && isEnoughTimePast)
                    {                        
                        HandleKeyPressed(key);
                        hookProcArgs.Handled = true;
                        _lastTimeKeyboardAffectedScrubbing = DateTime.Now;
                    }
                    else if (!WatchControl._Tree.IsKeyboardFocusWithin)
                    {
                        hookProcArgs.Handled = true;
                    }

                    // Navigation keys never reach the close logic below.
                    return;
                }
                
                // While this window is inactive and no other product window is active, any key
                // except Shift or Ctrl closes the tip. While it is active, only F1 to F24 close
                // it.
                if (!IsActive && !IsAnotherElviRioWindowActive())
                {
                    if (!IfShiftKey(key) && !IfCtrlKey(key))
                    {
                        CloseDataTip();
                    }
                }
                else if (!IsActive && key == Key.Escape && !IsAnotherElviRioWindowActive())
                {
                    CloseDataTip();
                }
                else if (IsActive && IsFKey(key))
                {
                    CloseDataTip();
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error when handling PartDataTip keyboard navigation", ex);
            }
        }

        private bool IsEnoughTimePastInOrderToUpdateOnKeyPressed()
        {
            // Example: a key 50 ms after the last forwarded one gives false; a key at 90 ms gives
            // true.
            var timePast = DateTime.Now - _lastTimeKeyboardAffectedScrubbing;
            return timePast.TotalMilliseconds > 80;
        }

        private bool IfShiftKey(Key pressedKey)
        {
            return pressedKey == Key.LeftShift || pressedKey == Key.RightShift;
        }

        private bool IfCtrlKey(Key pressedKey)
        {
            return pressedKey == Key.LeftCtrl || pressedKey == Key.RightCtrl;
        }
        
        private bool IsControlKey(Key pressedKey)
        {
            return _controlKeys.Contains(pressedKey) || IsFKey(pressedKey);
        }

        private bool IsFKey(Key pressedKey)
        {
            return pressedKey >= Key.F1 && pressedKey <= Key.F24;
        }

        private void MouseHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                // Code 0 is HC_ACTION; other codes are ignored.
                if (hookProcArgs.Code == 0)
                {
                    var mouseHookStruct =
                        (WIN32MOUSEHOOKSTRUCT) Marshal.PtrToStructure(hookProcArgs.LParam,
                            typeof(WIN32MOUSEHOOKSTRUCT));

                    // Only a move to a point different from _lastPoint is handled. _lastPoint is
                    // then stored in WPF coordinates, the same units as the window bounds.
                    if ((int) hookProcArgs.WParam == (int) Win32MouseMessages.WM_MOUSEMOVE &&
                        !_lastPoint.Equals(mouseHookStruct.pt))
                    {
                        int x, y;
                        WpfUtils.ConvertFromPhysicalToWpfCoordinate(mouseHookStruct.pt.X, mouseHookStruct.pt.Y, out x,
                            out y);
                        _lastPoint.X = x;
                        _lastPoint.Y = y;
                        OnMouseMove();
                    }
                    else
                    {
                        // Left and right button presses and wheel turns are the only other
                        // messages acted on.
                        switch ((int)hookProcArgs.WParam)
                        {
                            case (int)Win32MouseMessages.WM_LBUTTONDOWN:
                            case (int)Win32MouseMessages.WM_RBUTTONDOWN:
                                OnMouseButtonDown();
                                break;
                            case (int)Win32MouseMessages.WM_MOUSEWHEEL:
                                OnMouseWheel();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private void OnMouseWheel()
        {
            // A wheel turn closes the tip only while it is not the active window. The open-menu
            // state is not consulted here.
            if (!IsActive)
            {
                CloseDtaTipIfNotSuppressed();
            }
        }

        private void OnMouseButtonDown()
        {
            // Before the window has ever been activated, a click outside RestoreBounds (the aura
            // is not included) closes it. After activation, outside clicks close it through
            // deactivation in WndProc.
            if (!_wasActivated)
            {
                if (!RestoreBounds.Contains(_lastPoint.X, _lastPoint.Y) && !_isMenuOpen &&
                    !IsAnotherElviRioWindowActive())
                {
                    CloseDtaTipIfNotSuppressed();
                }
            }
        }

        private void OnMouseMove()
        {
            if (IsEligibleToBeClosedOnMouse())
            {
                CloseDtaTipIfNotSuppressed();
            }
        }

        /// <summary>
        /// Example: a 200 by 150 window at (100,100) with AuraSize 10 has an aura from (90,90) to
        /// (310,260). The pointer at (95,95) keeps the tip open; at (85,95) it closes if every
        /// other condition holds.
        /// </summary>
        public bool IsEligibleToBeClosedOnMouse()
        {
            return !SuppressCloseDataTip &&
                   !IsActive && _closeWindowOnLoastFocus && CallerAllowsClosing() &&
                   !_boundsWithAura.Contains(_lastPoint.X, _lastPoint.Y) && !_isMenuOpen &&
                   !IsAnotherElviRioWindowActive();
        }

        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Covers closes started outside DispatcherCloseDataTip, so the hooks are removed
                // whichever way the window closes.
                _isClosing = true;
                UnhookInputMessages();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                VsMouseCursorResponsiveNativeWindow.OverrideWmSetCursor(new WindowInteropHelper(this).Handle);

                // Hooks are installed only here, after the native handle exists.
                HookToInputMessages();

                // The size returned after constraining the window to the screen seeds the aura
                // rectangle.
                var workingSize = this.ConstraintWindowByScreenBoundaries(0);

                UpdateAura(workingSize);
            }
            catch (Exception ex)
            {
                SetInitializationError();
                ErrorNotificationLogger.LogException(ex);
            }
        }

        protected void Window_Activated(object sender, EventArgs e)
        {
            // _wasActivated is never reset and turns off the click-outside close in
            // OnMouseButtonDown. WndProc clears Topmost again on deactivation.
            _wasActivated = true;
            Topmost = true;
        }

        protected void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Once resized by hand, the window skips all adjustments below, aura updates included.
            if (_hasManuallyResized)
            {
                return;
            }

            try
            {
                if (!IsActive)
                {
                    _initialSize.Height = ActualHeight;
                    _initialSize.Width = ActualWidth;
                }
                // While the search box has focus, the window is held at least as large as the
                // watch control; txtSearchBox_IsKeyboardFocusedChanged releases this.
                if (WatchControl.txtSearchBox.IsFocused)
                {
                    MinHeight = WatchControl.ActualHeight;
                    MinWidth = WatchControl.ActualWidth;
                }
                e.KeepMouseOverScrollThumb();
                UpdateAura(e.NewSize);
            }
            catch (Exception ex)
            {
                SetInitializationError();
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private void UpdateAura(Size windowSize)
        {
            // Inflate adds AuraSize on both sides, so each dimension grows by twice AuraSize. Left
            // and Top are read at call time.
            _boundsWithAura = new Rect(new Point(Left, Top), windowSize);
            _boundsWithAura.Inflate(AuraSize, AuraSize);
        }

        protected void Window_OnContextMenuOpening(object sender, EventArgs eventArgs)
        {
            try
            {
                // An open context menu blocks the click, move and deactivation closes.
                _isMenuOpen = true;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        protected void Window_OnContextMenuClosing(object sender, EventArgs eventArgs)
        {
            try
            {
                _isMenuOpen = false;
                // Activating again after the menu closes makes the IsActive checks in the hook
                // handlers see the tip as active.
                Activate();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            source.AddHook(WndProc); // start processing window messages
        }
        
        /// <summary>
        /// Returns zero without setting handled, so WPF still processes every message after this
        /// hook.
        /// </summary>
        private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam,
            ref bool handled)
        {
            const int WM_ACTIVATE = 0x0006;

            if (msg == WM_ACTIVATE)
            {
                // A wParam of 0 is WA_INACTIVE, and lParam then holds the handle of the window
                // being activated.
                var message = (int)wParam;
                var isInactive = message == 0;

                if (isInactive)
                {
                    Topmost = false;
                    
                    // Losing activation to another product window or to a WPF popup keeps the tip
                    // open.
                    if (!SuppressCloseDataTip && !_isClosing && !_isMenuOpen && !IsElviRioWindow(lParam))
                    {
                        CloseDataTip();
                    }
                }
            }

            return IntPtr.Zero;
        }

        private static bool IsElviRioWindow(nint windowHWnd)
        {
            var isSolvaVexWindow = false;
            if (windowHWnd != IntPtr.Zero)
            {
                var window = HwndSource.FromHwnd(windowHWnd);
                if (window != null)
                {
                    // PopupRoot is matched by its full type name rather than by type.
                    if (window.RootVisual is SolvaVexWindowBase ||
                        window.RootVisual is SolvaVexDialogWindow ||
                        window.RootVisual.GetType().FullName == "System.Windows.Controls.Primitives.PopupRoot")
                    {
                        isSolvaVexWindow = true;
                    }
                }
            }
            return isSolvaVexWindow;
        }

        private bool IsAnotherElviRioWindowActive()
        {
            // True only when a product window other than this one is active; null means none is.
            return SolvaVexWindowBase.ActiveSolvaVexWindow != this && SolvaVexWindowBase.ActiveSolvaVexWindow != null;
        }

        #region Resizing

        protected void ResizeBegin(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle)
            {
                // Capturing the mouse keeps Resize receiving moves after the pointer leaves the
                // thin border rectangle.
                _isResizing = true;
                ((Rectangle)sender).CaptureMouse();
            }
        }

        protected void ResizeEnd(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle && _isResizing)
            {
                // Raises the maximums to at least the dragged size and remembers them, since
                // Resize set them to infinity during the drag.
                MaxWidth = _originalMaxWidth = Math.Max(Width, _originalMaxWidth);
                MaxHeight = _originalMaxHeight = Math.Max(Height, _originalMaxHeight);
                ((Rectangle)sender).ReleaseMouseCapture();
                _isResizing = false;
            }
        }

        protected void Resize(object sender, MouseEventArgs e)
        {
            if (_isResizing && sender is Rectangle)
            {
                _horizontalDirection = HorizontalDirection.None;
                _verticalDirection = VerticalDirection.None;
                double x = e.GetPosition(this).X;
                double y = e.GetPosition(this).Y;

                Rectangle rect = (Rectangle)sender;
                // The grid cell of the border rectangle picks the edge: column 0 or 2 gives left
                // or right, row 0 or 2 gives top or bottom, and corners set both.
                _horizontalDirection = GetHorizontalDirection((int)rect.GetValue(Grid.ColumnProperty));
                _verticalDirection = GetVerticalDirection((int)rect.GetValue(Grid.RowProperty));

                Resize(_verticalDirection, _horizontalDirection, x, y);
            }
        }

        private VerticalDirection GetVerticalDirection(int column)
        {
            switch (column)
            {
                case 0:
                    return VerticalDirection.Top;
                case 2:
                    return VerticalDirection.Bottom;
                default:
                    return VerticalDirection.None;
            }
        }

        private HorizontalDirection GetHorizontalDirection(int row)
        {
            switch (row)
            {
                case 0:
                    return HorizontalDirection.Left;
                case 2:
                    return HorizontalDirection.Right;
                default:
                    return HorizontalDirection.None;
            }
        }

        private void StartResizing()
        {
            // Manual sizing stops WPF from fitting the window to its content during the drag;
            // WatchControl_OnNodeWasExpanded may switch back.
            SizeToContent = SizeToContent.Manual;
        }

        private void Resize(VerticalDirection verticalDirection, HorizontalDirection horizontalDirection, double x, double y)
        {
            if (horizontalDirection == HorizontalDirection.Left)
            {
                // Example: with ResizeBorderLength 5 and a 20-wide button container, a pointer at
                // x = 40 gives an adjustment of 15. Width shrinks by 15 and Left moves right by
                // 15; a negative adjustment grows the window leftward.
                var adjustment = x - (ResizeBorderLength + ReusablePinnedControl.ActionButtonContainerWidth);
                if (CanBeResizedTowardsLeft(adjustment, Width))
                {
                    StartResizing();
                    MaxWidth = double.PositiveInfinity;
                    Width -= adjustment;
                    Left += adjustment;
                }
            }

            if (horizontalDirection == HorizontalDirection.Right)
            {
                // x is measured from the window's left edge. The new width is x plus the border
                // and container widths, never below MinWidth, and it applies only when it differs
                // from the current width by more than ResizeBorderLength.
                x = x + ResizeBorderLength + ReusablePinnedControl.ActionButtonContainerWidth;
                var tmp = Math.Max(MinWidth, Math.Min(double.PositiveInfinity, x));
                var delta = Math.Abs(Width - tmp);
                if (CanBeResizedTowardRight(delta))
                {
                    StartResizing();
                    MaxWidth = double.PositiveInfinity;
                    Width = tmp;
                }
            }

            if (verticalDirection == VerticalDirection.Top)
            {
                // Top works like left without the button container: a positive adjustment moves
                // Top down and shrinks Height by the same amount.
                var adjustment = y - ResizeBorderLength;
                if (CanBeResizedTowardTop(adjustment, Height))
                {
                    StartResizing();
                    MaxHeight = double.PositiveInfinity;
                    Height -= adjustment;
                    Top += adjustment;
                }
            }

            if (verticalDirection == VerticalDirection.Bottom)
            {
                // Example: with MinHeight 100 and a pointer at y = 300, the new height is 305,
                // applied only if the current height is more than 5 away from it.
                var tmp = Math.Max(MinHeight, Math.Min(double.PositiveInfinity, y + ResizeBorderLength));
                var delta = Math.Abs(Height - tmp);
                if (CanBeResizedTowardBottom(delta))
                {
                    StartResizing();
                    MaxHeight = double.PositiveInfinity;
                    Height = tmp;
                }
            }

            // Reaching the optimal height counts as a manual resize. That freezes
            // Window_SizeChanged handling and stops node expansion from refitting to content.
            // While _optimalHeight is still NaN the comparison is false.
            if (Height >= _optimalHeight)
            {
                _hasManuallyResized = true;
            }
        }

        private bool CanBeResizedTowardBottom(double delta)
        {
            // ResizeBorderLength acts as a dead zone, so pointer movement under it changes
            // nothing.
            return delta > ResizeBorderLength;
        }

        private bool CanBeResizedTowardRight(double delta)
        {
            return delta > ResizeBorderLength;
        }

        private bool CanBeResizedTowardsLeft(double x, double workingWidth)
        {
            // The width left after the adjustment must stay at or above MinWidth.
            return (workingWidth - x >= MinWidth && workingWidth - x <= double.PositiveInfinity)
                && Math.Abs(x) > ResizeBorderLength;
        }

        private bool CanBeResizedTowardTop(double delta, double workingHeight)
        {
            return (workingHeight - delta >= MinHeight && workingHeight - delta <= double.PositiveInfinity)
                && Math.Abs(delta) > ResizeBorderLength;
        }
        #endregion

        public void SetOriginalLevelOpacity()
        {
            Opacity = 1;
        }

        public void ReduceOpacity()
        {
            Opacity = 0.2;
        }

        protected void WatchControl_OnNodeWasExpanded(object sender, RoutedEventArgs e)
        {
            var currentHeight = Height;
            var currentWidth = Width;
            // Expanding a node refits the window to its content only while the window is below its
            // optimal size and has not been resized by hand.
            if (currentHeight < _optimalHeight || currentWidth < _optimalWidth)
            {
                if (!_hasManuallyResized)
                {
                    SizeToContent = SizeToContent.WidthAndHeight;
                    _hasManuallyResized = false;
                }
            }
        }

        protected void DataTipWindow_OnLayoutUpdated(object sender, EventArgs e)
        {
            // Each value is taken once, on the first layout pass, from the maximums then in force;
            // the optimal height is half of MaxHeight.
            _originalMaxHeight = double.IsNaN(_originalMaxHeight) ? MaxHeight : _originalMaxHeight;
            _originalMaxWidth = double.IsNaN(_originalMaxWidth) ? MaxWidth : _originalMaxWidth;
            _optimalHeight = double.IsNaN(_optimalHeight) ? (MaxHeight / 2.0) : _optimalHeight;
            _optimalWidth = double.IsNaN(_optimalWidth) ? MaxHeight / 3.0 : _optimalWidth;
        }

        protected void OnItemSelectedOnWatchControl(object sender, RoutedEventArgs e)
        {
            if (!_initialized)
            {
                return;
            }
            if (!WatchControl._Tree.IsKeyboardFocusWithin)
            {
                return;
            }
            // Selections raised while _listenToChanges is off, including those set off by the
            // dispatch below, are skipped.
            if (!_listenToChanges)
            {
                return;
            }
            using (_listenToChanges.ToggleIfDefault())
            {
                // The root node is skipped. The first view-model type that DataContext matches
                // receives the node and the handler returns; otherwise e.Handled is left false.
                var originalSender = e.OriginalSource as TreeListItem;
                if (originalSender?.DataContext != null && WatchControl.Model.Root != null &&
                    originalSender.Node.Tag != WatchControl.Model.Root)
                {
                    var expressionTreeNode = originalSender.Node.Tag as ExpressionTreeNode;
                    if (expressionTreeNode != null)
                    {
                        var viewModel2 = this.DataContext as FluentPartDataTipViewModel;
                        if (viewModel2 != null)
                        {
                            viewModel2.NodeSelectedCommand.Execute(expressionTreeNode);
                            return;
                        }
                        var viewModel3 = this.DataContext as PredictPartDataTipViewModel;
                        if (viewModel3 != null)
                        {
                            viewModel3.NodeSelectedCommand.Execute(expressionTreeNode);
                            return;
                        }
                        var viewModel = this.DataContext as Hud.Implementation.Predict.Model.PredictIteratableExpressionViewModel;
                        if (viewModel != null)
                        {
                            viewModel.NodeSelectedCommand.Execute(expressionTreeNode);
                            return;
                        }
                    }
                }
                e.Handled = false;
            }
        }
    }
}

/*
 * Base controller for a modeless breakpoint editor window, tracking which breakpoint the window
 * shows. OpenEditor raises EditorOpening, then ShowEditorWindow either reuses the window that is
 * already open or builds, positions and shows a new one through the derived CreateEditorWindow,
 * and EditorOpened fires last. While the window lives, its move and resize events become
 * EditorChanged notifications carrying its bounds and the breakpoint. Its Closing event detaches
 * handlers, clears the open flag and raises EditorClosed. The _isWindowOpen flag gates
 * CurrentlyEditedBreakpoint, so the property reads null whenever no window is open.
 */
using System;
using System.ComponentModel;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.DataTip_replacement;
using JetBrains.Annotations;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.BreakpointsPinning;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    /// <summary>
    /// TViewModel is what CreateWindow resolves and sets as the window's DataContext, and
    /// UpdateViewedBreakpoint later looks for that same type on the DataContext.
    /// </summary>
    public abstract class BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel> where TBreakpointInfo : BreakpointInfoBase where TViewModel : BreakpointViewModelBase<TBreakpointInfo>
    {
        private readonly BreakpointsManagerBase<TBreakpointInfo> _manager;
        private readonly BreakpointOnPropertyHelper _helper;
        /// <summary>
        /// Keeps the last shown breakpoint even after the window closes; the public property hides
        /// it unless _isWindowOpen is true.
        /// </summary>
        private TBreakpointInfo _currentlyEditedBreakpoint;
        private SolvaVexModelessWindow _editorWindow;
        /// <summary>
        /// Set only after Show returns and cleared in the Closing handler;
        /// CurrentlyEditedBreakpoint and the early return in ShowEditorWindow both depend on it.
        /// </summary>
        private bool _isWindowOpen;
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check, which
        /// every raise site in this class relies on.
        /// </summary>
        public event EventHandler<BreakpointEditorOpeningEventArgs<TBreakpointInfo>> EditorOpening = (a, b) => { };
        public event EventHandler<EventArgs> EditorOpened = (a, b) => { };
        public event EventHandler<BreakpointEditorChangedEventArgs<TBreakpointInfo>> EditorChanged = (a, b) => { };
        public event EventHandler<BreakpointEditorChangedEventArgs<TBreakpointInfo>> EditorClosed = (a, b) => { };
        public event EventHandler<CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo>> CurrentlyEditedBreakpointChanged = (a, b) => { };

        /// <summary>
        /// Subscribes to the manager's Deleted and LocationChanged events and to the static
        /// debugger context and mode events, whose handlers call CloseEditor.
        /// </summary>
        protected BreakpointEditorWindowControllerBase([NotNull] BreakpointsManagerBase<TBreakpointInfo> manager,
            [NotNull] BreakpointOnPropertyHelper helper)
        {
            _helper = helper;
            _manager = manager;
            _manager.Deleted += ManagerOnDeleted;
            _manager.LocationChanged += ManagerOnLocationChanged;
            VisualStudioEvents.DebuggerContextChanged += VisualStudioEventsOnDebuggerContextChanged;
            VisualStudioEvents.DebuggerModeChanged += VisualStudioEventsOnDebuggerModeChanged;
        }

        /// <summary>
        ///     Creates the editor window
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        protected abstract SolvaVexModelessWindow CreateEditorWindow([NotNull] TBreakpointInfo info);

        public void CloseEditor()
        {
            if (!_isWindowOpen)
            {
                return;
            }
        }

        /// <summary>
        /// IsNewlyCreated is recorded before the null check, so it changes even when the call then
        /// throws. After that CloseEditor runs, EditorOpening fires before any window exists,
        /// ShowEditorWindow creates or reuses the window, and EditorOpened fires last.
        /// </summary>
        public void OpenEditor(TBreakpointInfo info, bool isNewlyCreated)
        {
            IsNewlyCreated = isNewlyCreated;

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            CloseEditor();

            EditorOpening(this, new BreakpointEditorOpeningEventArgs<TBreakpointInfo>(info));

            ShowEditorWindow(info);

            EditorOpened(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the window's stored Left, Top, Width and Height. _editorWindow is null before the
        /// first open and after Closing, so a call at those times throws NullReferenceException.
        /// </summary>
        public System.Windows.Rect GetWindowRect()
        {
            return new System.Windows.Rect(_editorWindow.Left, _editorWindow.Top, _editorWindow.Width, _editorWindow.Height);
        }

        /// <summary>
        /// Keeps the value from the latest OpenEditor call; the conditional view model reads it on
        /// cancel to decide whether to delete the breakpoint.
        /// </summary>
        [UsedImplicitly]
        public bool IsNewlyCreated { get; protected set; }

        public void DeleteBreakpoint(TBreakpointInfo info)
        {
            Manager.DeleteBreakpoint(info);
        }

        /// <summary>
        /// The setter also stores null when no window is open, which is why ShowEditorWindow writes
        /// _currentlyEditedBreakpoint directly before the open flag is set.
        /// </summary>
        public TBreakpointInfo CurrentlyEditedBreakpoint
        {
            get => _isWindowOpen ? _currentlyEditedBreakpoint : null;
            set => _currentlyEditedBreakpoint = _isWindowOpen ? value : null;
        }


        public bool IsEditorOpen => _isWindowOpen;

        /// <summary>
        /// Stores info through the property and then raises CurrentlyEditedBreakpointChanged. If no
        /// window is open, the stored value becomes null but the event still carries info.
        /// </summary>
        protected void SetCurrentlyEditedBreakpoint(TBreakpointInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            CurrentlyEditedBreakpoint = info;
            CurrentlyEditedBreakpointChanged(this, new CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo>(info));
        }

        /// <summary>
        /// With a window already open, the derived ShouldUpdateViewedBreakpoint decides whether to
        /// push info into it, record it, publish EditorChanged with the current bounds and focus
        /// it; no second window is created. Otherwise the window is created and the field is set
        /// first, because UpdateViewedBreakpoint throws when EditorWindow is null. The window is
        /// then positioned, any open data tip is closed, handlers are attached and the window is
        /// shown.
        /// </summary>
        protected void ShowEditorWindow(TBreakpointInfo info)
        {
            if (_isWindowOpen)
            {
                if (ShouldUpdateViewedBreakpoint(info))
                {
                    UpdateViewedBreakpoint(info);
                    _currentlyEditedBreakpoint = info;
                    OnEditorChanged();
                    _editorWindow.Focus();
                }

                return;
            }

            _editorWindow = CreateEditorWindow(info);
            _currentlyEditedBreakpoint = info;
            UpdateViewedBreakpoint(info);

            var activeCodeView = VisualStudioServices.VsTextManager.GetActiveCodeView();

            SetEditorWindowPosition(info, activeCodeView);

            VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>().GetDataTipProvider().CloseDataTipIfOpen();


            _editorWindow.Loaded += EditorWindowLoaded;
            _editorWindow.Closing += EditorWindowClosing;
            _editorWindow.LocationChanged += EditorLocationChanged;
            _editorWindow.SizeChanged += EditorSizeChanged;

            _editorWindow.Show();
            // Set after Show, so during Show the public property still reads null.
            _isWindowOpen = true;
        }

        /// <summary>
        /// Repositions only when a code view is active, the breakpoint has an actual location and
        /// that view shows the same file; otherwise the window keeps the position it was created
        /// with.
        /// </summary>
        private void SetEditorWindowPosition(TBreakpointInfo info, IVsTextView activeCodeView)
        {
            if (activeCodeView == null || info.ActualLocation == null || !IsActiveWindowContainBreakPointSourceCode(info, activeCodeView))
            {
                return;
            }

            // Takes the screen point of the breakpoint's line at 1-based column 3, converts it
            // from physical pixels to WPF units, and places the window 75 units below it: a
            // converted point of (200, 120) gives Left 200 and Top 195.
            System.Windows.Point wpfPoint = activeCodeView.GetScreenPointFromLineColumn1Based(
                new DebuggerPosition(info.ActualLocation.Location.Line, 3));

            WpfUtils.ConvertFromPhysicalToWpfCoordinate(wpfPoint.X, wpfPoint.Y, out int wpfX, out int wpfY);

            _editorWindow.Top = wpfY + 75;
            _editorWindow.Left = wpfX;
        }

        private static bool IsActiveWindowContainBreakPointSourceCode(TBreakpointInfo info,
            IVsTextView activeCodeView)
        {
            // Compares the view's full path with the breakpoint's file path using IsSameFileName.
            return activeCodeView.GetFullPath().IsSameFileName(info.ActualLocation.FilePath);
        }

        protected BreakpointsManagerBase<TBreakpointInfo> Manager => _manager;

        protected BreakpointOnPropertyHelper Helper => _helper;

        protected SolvaVexModelessWindow EditorWindow => _editorWindow;

        /// <summary>
        ///     Gets the breakpoints manager as a <see cref="BreakpointsManager" />. This can be more convenient for derived
        ///     classes, due to the fact that the breakpoints manager is not generic, and allows easier API when dealing with
        ///     breakpoints.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when this class is not constructed with a BreakpointsManager.</exception>
        protected BreakpointsManager BreakpointsManager
        {
            get
            {
                return Manager as BreakpointsManager ??
                    throw new InvalidOperationException("Unable to retrieve the breakpoints manager!");
            }
        }

        private void ManagerOnDeleted(object sender, BreakpointDeletedEventArgs<TBreakpointInfo> breakpointDeletedEventArgs)
        {
            CloseEditor();
        }

        /// <summary>
        /// Reacts only when the moved breakpoint's identifier equals the edited one; with no open
        /// window CurrentlyEditedBreakpoint is null and nothing happens.
        /// </summary>
        private void ManagerOnLocationChanged(object sender, BreakpointLocationChangedEventArgs args)
        {
            if (CurrentlyEditedBreakpoint != null && CurrentlyEditedBreakpoint.Identifier == args.Identifier)
            {
                CloseEditor();
            }
        }

        private void VisualStudioEventsOnDebuggerContextChanged(object sender, EventArgs eventArgs)
        {
            CloseEditor();
        }

        private void VisualStudioEventsOnDebuggerModeChanged(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            CloseEditor();
        }

        /// <summary>
        /// Runs once: after constraining the window to the screen bounds it detaches itself, so
        /// later Loaded events do not constrain again.
        /// </summary>
        private void EditorWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is System.Windows.Window window)
            {
                WpfUtils.ConstraintWindowByScreenBoundaries(window, 150);
                window.Loaded -= EditorWindowLoaded;
            }
        }

        /// <summary>
        /// Clears the open flag before raising EditorClosed, so listeners see
        /// CurrentlyEditedBreakpoint as null. They must use the event args instead, which carry
        /// zero bounds and the last edited breakpoint.
        /// </summary>
        private void EditorWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                if (!(sender is System.Windows.Window window))
                {
                    return;
                }

                window.Closing -= EditorWindowClosing;
                window.LocationChanged -= EditorLocationChanged;
                window.SizeChanged -= EditorSizeChanged;
                _isWindowOpen = false;
                EditorClosed(_editorWindow, new BreakpointEditorChangedEventArgs<TBreakpointInfo>(0, 0, 0, 0, _currentlyEditedBreakpoint));
            }
            catch (Exception)
            {
                // An exception from the EditorClosed listeners is logged without UI and not
                // rethrown, so the Closing event is not cancelled by it.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Setter Breakpoint Window Is Failed");
            }
            finally
            {
                // Runs on every path, including a sender that is not a Window, so _editorWindow is
                // null after any Closing.
                _editorWindow = null;
            }
        }

        /// <summary>
        /// Size and location changes both funnel into OnEditorChanged; listener exceptions are
        /// logged rather than propagated into WPF's event dispatch.
        /// </summary>
        private void EditorSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            try
            {
                OnEditorChanged();
            }
            catch (Exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Breakpoint Window Is Failed");
            }
        }

        private void EditorLocationChanged(object sender, EventArgs e)
        {
            try
            {
                OnEditorChanged();
            }
            catch (Exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Breakpoint Window Is Failed");
            }
        }

        /// <summary>
        /// Publishes Top, Left, ActualHeight and ActualWidth, in that order, with the window as
        /// sender. These are the rendered sizes, unlike the Width and Height values used by
        /// GetWindowRect.
        /// </summary>
        private void OnEditorChanged()
        {
            var editorChangedEventArgs = new BreakpointEditorChangedEventArgs<TBreakpointInfo>(_editorWindow.Top,
                _editorWindow.Left, _editorWindow.ActualHeight, _editorWindow.ActualWidth, _currentlyEditedBreakpoint);

            EditorChanged(_editorWindow, editorChangedEventArgs);
        }

        /// <summary>
        ///     A convenience method that can be used by derived classes that create their window using the
        ///     <see cref="ViewModelLocator" />.
        /// </summary>
        /// <returns></returns>
        protected static T CreateWindow<T>() where T : SolvaVexModelessWindow, new()
        {
            // The resolved view model becomes the window's DataContext, and both are handed to
            // CloseHandler.Create; this is the link UpdateViewedBreakpoint follows later.
            var vm = ViewModelLocator.ResolveViewModel<TViewModel>();
            var window = new T { DataContext = vm };
            CloseHandler.Create(window, vm);
            return window;
        }

        /// <summary>
        /// The default always pushes a new breakpoint into an already open window; an override
        /// returning false leaves the window untouched, and OpenEditor then only raises its events.
        /// </summary>
        protected virtual bool ShouldUpdateViewedBreakpoint(TBreakpointInfo info)
        {
            return true;
        }

        /// <summary>
        /// Throws if no window exists; if the DataContext is not a TViewModel, the update is
        /// skipped without error.
        /// </summary>
        protected virtual void UpdateViewedBreakpoint(TBreakpointInfo info)
        {
            var editorWindow = EditorWindow;

            if (editorWindow == null)
            {
                throw new InvalidOperationException("Unable to retrieve the editor window");
            }

            var vm = editorWindow.DataContext as TViewModel;
            vm?.UpdateViewedBreakpoint(info);
        }
    }
}

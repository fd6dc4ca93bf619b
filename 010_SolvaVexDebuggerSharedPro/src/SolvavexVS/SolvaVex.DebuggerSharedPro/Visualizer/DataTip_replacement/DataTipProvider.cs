/*
 * Picks and shows the debugger data tip window for a token under the mouse. DataTipProvider asks
 * DataTipInfoObtainerFactory for an obtainer and gets a DataTipInfo from it. The factory hands out
 * the prediction-based obtainer when the token's span lies inside a prediction or the session is a
 * Live Share guest, and the standard one otherwise. The provider then decides whether a new window
 * should replace the current one, closes other data tips, and opens a DataTipWindow beside the
 * cursor. The Window property is the shared state: it is set on show and cleared on close, and
 * class-wide Ctrl key handlers dim and disable it while Ctrl is held.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.IVsTextViewEx;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.PartDataTip;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.Debugging;
using DebuggerShared.Services.Debugging.DebugEvents;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.Monitoring.MonitoringEvents;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.LiveShare;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using TextSpan = Microsoft.CodeAnalysis.Text.TextSpan;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Hud.PartDataTip;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using DataTipWindow = SolvaVex.DebuggerSharedPro.Hud.PartDataTip.DataTipWindow;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class DataTipInfoObtainerFactory {
        /// <summary>
        /// The two obtainers and the orchestrator come from MEF; the factory only chooses between
        /// the obtainers.
        /// </summary>
        private readonly PredictDataTipInfoObtainer _predictDataTipInfoObtainer;
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly StandardDataTipInfoObtainer _standardDataTipInfoObtainer;

        [ImportingConstructor]
        public DataTipInfoObtainerFactory(PredictOrchestrator predictOrchestrator, 
                                          PredictDataTipInfoObtainer predictDataTipInfoObtainer, 
                                          StandardDataTipInfoObtainer standardDataTipInfoObtainer) {
            // Exceptions are logged without showing UI, so the constructor never throws; a failure
            // here leaves the fields null.
            try {
                _predictDataTipInfoObtainer = predictDataTipInfoObtainer;
                _standardDataTipInfoObtainer = standardDataTipInfoObtainer;
                _predictOrchestrator = predictOrchestrator;
            }
            catch (Exception ex) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public IDataTipInfoObtainer GetDataTipInfoObtainer(TextSpan span, IVsTextView activeCodeView)
        {
            var textView = activeCodeView.GetTextViewHost().TextView;
            // Either condition is enough. A token inside a predicted region, or any token while
            // this session is a Live Share guest, gets the prediction obtainer.
            if (_predictOrchestrator.IsSpanWithinPrediction(span, textView) || VSLiveShareConfiguration.IsLiveShareGuest)
            {
                return _predictDataTipInfoObtainer;
            }

            return _standardDataTipInfoObtainer;
        }
        private bool IsPredictMargin(IVsTextView activeCodeView) {
            return (activeCodeView.GetTextViewHost().TextView).IsGoToExecutionMargin();
        }
    }
    [Export(typeof(IDataTipProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DataTipProvider : IDataTipProvider
    {
        public DataTipWindowBase Window { get; private set; }
        public event Action<DataTipInfo, SyntaxTree> DataTipShown;
        public event Action DataTipWindowClosed;
        public bool AvoidShowingDataTip { get; set; }
        /// <summary>
        /// True only while Window is non-null; OnDataTipWindowClosed and CloseDataTipIfOpen both
        /// clear it.
        /// </summary>
        public bool IsDataTipShown => Window != null;
        private DataTipInfoObtainerFactory _dataTipInfoObtainerFactory;

        [ImportingConstructor]
        public DataTipProvider(DataTipInfoObtainerFactory dataTipInfoObtainerFactory)
        {
            try
            {
                // The handlers are registered for the Window class with handledEventsToo set to
                // true. They therefore see Ctrl presses in every WPF window, even ones already
                // marked handled.
                EventManager.RegisterClassHandler(typeof(Window), (Keyboard.KeyUpEvent), new KeyEventHandler(KeyUpHandler),
                    true);
                EventManager.RegisterClassHandler(typeof(Window), (Keyboard.KeyDownEvent), new KeyEventHandler(KeyDownHandler),
                    true);
                _dataTipInfoObtainerFactory = dataTipInfoObtainerFactory;

            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
        private void KeyDownHandler(object sender, KeyEventArgs e) {
            try {
                // When focus is in a TextBox or the code editor, pressing Ctrl leaves the tip
                // enabled and the key event unhandled.
                if (Window == null || IsFocusedElementEditable) return;
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) {
                    Window.ReduceOpacity();
                    Window.IsWindowEnabled = false;
                    e.Handled = true;
                }
            }
            catch (Exception ex) {
                ErrorNotificationLogger.LogException(ex);
            }
        }
        private bool IsFocusedElementEditable
        {
            get
            {
                try
                {
                    // Off the window's dispatcher thread the element counts as editable, so
                    // KeyDownHandler returns without touching the window from the wrong thread.
                    if (Window.Dispatcher != null && !Window.Dispatcher.CheckAccess()) return true;
                    var focusedElement = FocusManager.GetFocusedElement(Window);
                    return focusedElement is TextBox || focusedElement.TryFindTopParent<TextBox>() != null || focusedElement.TryFindTopParent<SolvaVex.DebuggerSharedPro.UI.CodeEditor.Editor>() != null;

                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogException(ex);

                    // On a failed focus lookup the element counts as not editable, so Ctrl still
                    // dims the tip.
                    return false;
                }
            }
        }
        private void KeyUpHandler(object sender, KeyEventArgs e) {
            try {
                // Unlike key down, this path skips the editable-focus check, so releasing Ctrl
                // always restores opacity and re-enables the window.
                if (Window == null) return;
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl) {
                    Window.SetOriginalLevelOpacity();
                    Window.IsWindowEnabled = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex) {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// A new tip is shown only if showing isn't suppressed and the current window is missing or
        /// unloaded, or closable by the mouse while showing a different span. Example: a loaded,
        /// mouse-closable tip already over the same span returns false and the existing tip stays.
        /// </summary>
        private bool ShouldReopenDataTip(DataTipInfo newDataTip) => !AvoidShowingDataTip && (Window == null || !Window.IsLoaded || (Window.IsEligibleToBeClosedOnMouse() && !Window.IsShowingDataTipOver(newDataTip.Span)));

        /// <summary>
        /// AvoidShowingDataTip is reset only when a loaded window is actually closed; a
        /// never-loaded window is just dropped.
        /// </summary>
        public void CloseDataTipIfOpen() {
            if (Window != null) {
                if (Window.IsLoaded) {
                    Window.Close();
                    AvoidShowingDataTip = false;
                }
                // If Close raises Closed, OnDataTipWindowClosed has already cleared Window; this
                // assignment also covers the unloaded case.
                Window = null;
            }
        }
        
        /// <summary>
        /// Shows the datatip window
        /// </summary>
        public void ShowDataTip(SyntaxTree syntaxTree, SyntaxToken token, SemanticModel semanticModel,IVsTextView activeCodeView, CompleteExpressionViewModelRepository repository) 
        {
            
            // A null result means the obtainer found nothing to show for this token.
            DataTipInfo dataTipInfo = GetDataTipPosition(semanticModel, syntaxTree, token, repository, activeCodeView);
            if (dataTipInfo == null) return;
            var lineSpan = syntaxTree.GetLineSpan(dataTipInfo.Span);
            // The rectangle is captured before the check so the closing predicate can test whether
            // the cursor has left the token's area.
            var nodeRect = GetNodeRect(activeCodeView,lineSpan.StartLinePosition,lineSpan.EndLinePosition);

            if (!ShouldReopenDataTip(dataTipInfo)) return;
            DataTipShown?.Invoke(dataTipInfo, syntaxTree);
            // An aura of 10 is passed, and the tip may close only once the cursor is outside
            // nodeRect.
            ShowDataTip(dataTipInfo, 10, ()=>!nodeRect.Contains(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y));
        }

        public bool ShowDataTip(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing, EventHandler onClosed = null, bool checkShouldReopen = false)
        {
            // checkShouldReopen defaults to false, so callers of this overload skip the reopen
            // test unless they ask for it.
            if (checkShouldReopen && !ShouldReopenDataTip(dataTipInfo))
            {
                return false;
            }
            // Any data tip already open is closed before the new window is created.
            DataTipCloser.CloseAllDataTip();
            System.Drawing.Point mousePosition = System.Windows.Forms.Cursor.Position;
            // The cursor position is converted from physical pixels to WPF units. The window is
            // then placed 7 units below and 5 to the left of it.
            WpfUtils.ConvertFromPhysicalToWpfCoordinate(mousePosition.X, mousePosition.Y, out var x, out var y);
            Logger.SolvaVex.InfoFormat("About to show datatip. Mouse position X: {0} Y: {1}", mousePosition.X,
                mousePosition.Y);
            try
            {
                Window = new DataTipWindow(dataTipInfo, auraSize, allowClosing)
                {
                    Top = y + 7,
                    Left = x - 5
                };
                // A null onClosed adds nothing. When present it runs before OnDataTipWindowClosed,
                // which clears Window and raises DataTipWindowClosed.
                Window.Closed += onClosed;
                Window.Closed += OnDataTipWindowClosed;
                Window.Show();
            }
            catch (Exception)
            {
                // A half-created window is discarded before the exception propagates.
                CloseDataTipIfOpen();
                throw;
            }
            // The window may record an error during Show without throwing; that is turned into an
            // exception after cleanup.
            if (Window.IsErrorOccured) {
                CloseDataTipIfOpen();
                throw new ApplicationException("Failed to show datatip window");
            }
            return true;
        }

        private void OnDataTipWindowClosed(object sender, EventArgs e) {
            // Clearing Window makes IsDataTipShown false and makes both key handlers return early.
            Window = null;
            DataTipWindowClosed?.Invoke();
        }

        private static Rect GetNodeRect(IVsTextView activeCodeView, DebuggerPosition start, DebuggerPosition end)
        {
            var startPoint = activeCodeView.GetScreenPointFromLineColumn1Based(start);
            // The end line is advanced by one so the rectangle spans the height of the last line.
            // Otherwise a single-line token's rectangle would start and end on the same row.
            var endPoint = activeCodeView.GetScreenPointFromLineColumn1Based(new DebuggerPosition(end.Line + 1, end.Column));
            return new Rect(startPoint, endPoint);
        }

        private DataTipInfo GetDataTipPosition(SemanticModel semanticModel, SyntaxTree syntaxTree,
            SyntaxToken token,
            CompleteExpressionViewModelRepository repository, IVsTextView activeCodeView) {
            // The token's span decides which obtainer is used; that obtainer then computes the
            // DataTipInfo.
            return _dataTipInfoObtainerFactory.GetDataTipInfoObtainer(token.Span, activeCodeView).GetDataTipPosition(semanticModel, syntaxTree,
                                                                                                            token, repository);
        }
    }
}

/*
 * Wraps one FluentPart as a view model for an inter-line HUD element and relays the part's changes
 * to bound views. The constructor attaches a handler to the shared part state's ActiveStateChanged
 * and several Rx subscriptions to the part's PropertyChanged. Each subscription filters by
 * property name and re-raises the view-model properties that depend on it on the dispatcher. The
 * selected index and selection size are rebuilt from the part's selected node and the state's
 * selected invocation parts. Three lazily built relay commands forward to injected commands, and
 * the tooltip text follows the feature's active flag and the part's evaluation type.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.Infrastructure.Common.Events;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts
{
    internal class FluentExpressionPartViewModel : ObservableObject, IInterlineExpansionModeDecider, IInterlineViewModel, IDisposable
    {
        public const string NotAvailable = "?";

        public const string DestinationIndexNotAvailable = "-";
        public const string TimeoutMessage = "Evaluate LINQ query.";
        public const string PressToEvaluateMessage = "Click to evaluate LINQ query.";
        public const string NoResultsMessage = "No results.";
        /// <summary>
        /// The {0} is a composite-format placeholder, meant to be filled with string.Format.
        /// </summary>
        public const string ErrorMessage = "Error has occurred. {0}";

        private readonly FluentPart _fluentPart;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        private readonly SelectPartCommand _selectPartCommand;
        private readonly ShowNextPartAnnotationCommand _showNextPartAnnotationCommand;
        private readonly ShowPreviousPartAnnotationCommand _showPreviousPartAnnotationCommand;
        private readonly OpenFluentFlowPartContextData _openFluentFlowPartContextData;

        /// <summary>
        /// Starts true through an explicit conversion; each command body below tests it and returns
        /// without executing while it converts to false.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = (DisposableBooleanFlag) true;
        /// <summary>
        /// Keeps the state-change handler so Dispose can release it.
        /// </summary>
        private readonly IDisposable _listenToStateChanged;
        private bool _linqFeatureActive;
        private bool _showToolTipMessge;
        private string _toolTipMessge;
        /// <summary>
        /// Backing fields for the selection display; both stay null when this part has no selected
        /// node.
        /// </summary>
        private int? _selectedIndex;
        private int? _numberOfItemsInSelection;

        public FluentExpressionPartViewModel(FluentPart fluentPart, IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState, SelectPartCommand selectPartCommand, ShowNextPartAnnotationCommand showNextPartAnnotationCommand, ShowPreviousPartAnnotationCommand showPreviousPartAnnotationCommand)
        {
            _fluentPart = fluentPart;
            _fluentOrchestrator = fluentOrchestrator;
            _fluentPartState = fluentPartState;
            _openFluentFlowPartContextData = new OpenFluentFlowPartContextData(fluentPart);

            _selectPartCommand = selectPartCommand;
            _showNextPartAnnotationCommand = showNextPartAnnotationCommand;
            _showPreviousPartAnnotationCommand = showPreviousPartAnnotationCommand;

            // The handler is built with a removal callback that detaches it from
            // ActiveStateChanged; the same object is stored on the next lines so Dispose can
            // release it.
            var weakHandler = this.CreateWeakHandler(FluentPartStateOnActiveStateChanged, h => _fluentPartState.ActiveStateChanged -= h);
            _fluentPartState.ActiveStateChanged += (EventHandler) weakHandler;
            _listenToStateChanged = weakHandler;

            // Seeds the flag from the current state, because the event only reports later changes;
            // it must be set before UpdateToolTip, which reads it.
            LinqFeatureActive = _fluentPartState.Active;
            RegisterToFluentPartChanges();
            UpdateToolTip();

        }

        private void RegisterToFluentPartChanges()
        {
            // One event stream is shared by the filtered subscriptions below, and each Subscribe
            // attaches its own handler to the part's PropertyChanged.
            var fromEventPattern = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h);
            // An empty property name is the convention for "all properties changed", so every
            // dependent property is re-raised and the selection and tooltip are recomputed; stream
            // errors go to the logger.
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == string.Empty).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => DestinationCount);
                RaisePropertyChanged(() => IsEnabled);
                RaisePropertyChanged(() => DestinationIndex);
                RaisePropertyChanged(() => DestinationIndexToDisplay);
                RaisePropertyChanged(() => DisplayExtendedText);
                RaisePropertyChanged(() => SelectedIndexThrowException);
                RaisePropertyChanged(() => Reachability);
                RaisePropertyChanged(() => IsSelected);
                UpdateSelectedIndexAndNumberOfItemsInSelection();
                UpdateToolTip();
            }, ErrorNotificationLogger.LogException);
            // IsEnabled and DisplayExtendedText are raised too, since DisplayExtendedText reads
            // DestinationCount.
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.DestinationCount)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => DestinationCount);
                RaisePropertyChanged(() => IsEnabled);
                RaisePropertyChanged(() => DisplayExtendedText);
                UpdateSelectedIndexAndNumberOfItemsInSelection();
            }, ErrorNotificationLogger.LogException);
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.DestinationIndex)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => DestinationIndex);
                RaisePropertyChanged(() => DestinationIndexToDisplay);
                RaisePropertyChanged(() => DisplayExtendedText);
                UpdateSelectedIndexAndNumberOfItemsInSelection();
            }, ErrorNotificationLogger.LogException);
            // Only the computed selection fields depend on the selected node, and their setters
            // raise their own notifications.
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.SelectedNodeIdentifier)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                UpdateSelectedIndexAndNumberOfItemsInSelection();
            }, ErrorNotificationLogger.LogException);
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.SelectedIndexThrowException)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => SelectedIndexThrowException);
            }, ErrorNotificationLogger.LogException);
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.Reachability)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => Reachability);
            }, ErrorNotificationLogger.LogException);
            // Reachability is raised here as well as in its own handler above, so a selection
            // change also refreshes it.
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.IsSelected)).ObserveOnDispatcher().Subscribe(pattern =>
            {
                RaisePropertyChanged(() => DisplayExtendedText);
                RaisePropertyChanged(() => IsSelected);
                RaisePropertyChanged(() => Reachability);
            }, ErrorNotificationLogger.LogException);
            // Only the tooltip depends on the evaluation result.
            fromEventPattern.Where(pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.Evaluation)).ObserveOnDispatcher().Subscribe(pattern => UpdateToolTip(), ErrorNotificationLogger.LogException);

        }

        /// <summary>
        /// Example: a selected node with OperatorIndex 2 and IndexInOperatorLambda 0, plus a
        /// selected invocation part with OperationIndex 2 and DestinationCount 5, gives
        /// SelectedIndex 0 and NumberOfItemsInSelection 5. If no invocation part matches, the count
        /// is null.
        /// </summary>
        private void UpdateSelectedIndexAndNumberOfItemsInSelection()
        {
            // Null propagation turns a missing part or a missing selected node into a null index.
            SelectedIndex = _fluentPart?.SelectedNodeIdentifier?.IndexInOperatorLambda;
            if (SelectedIndex == null)
            {
                NumberOfItemsInSelection = null;
                return;
            }

            // _fluentPart and its SelectedNodeIdentifier cannot be null here, because a non-null
            // SelectedIndex was read through both.
            var selectedInvocationPart = _fluentPartState.SelectedInvocationParts.FirstOrDefault(p=>p.OperationIndex == _fluentPart.SelectedNodeIdentifier.OperatorIndex);
            NumberOfItemsInSelection = selectedInvocationPart?.DestinationCount;
        }

        public FluentPart FluentPart => _fluentPart;

        public int? DestinationCount => _fluentPart.DestinationCount;

        public bool SelectedIndexThrowException => _fluentPart.SelectedIndexThrowException;
        /// <summary>
        /// True only when the shared state has a selected part, this part has at least one
        /// destination, and the feature is active. For example, a null or zero DestinationCount
        /// returns false whatever the active flag is.
        /// </summary>
        public bool DisplayExtendedText
        {
            get
            {
                if (_fluentPartState.SelectedPart == null) return false;
                var destinationCount = DestinationCount;
                if (destinationCount == null || destinationCount == 0) return false;
                return _fluentPartState.Active;
            }
        }
        public bool IsSelected => _fluentPart.IsSelected;

        public int? SelectedIndex
        {
            get => _selectedIndex;
            set => Set(ref _selectedIndex, value, ()=>SelectedIndex);
        }

        public int? NumberOfItemsInSelection
        {
            get => _numberOfItemsInSelection;
            set => Set(ref _numberOfItemsInSelection, value, ()=>NumberOfItemsInSelection);
        }
        public int OperationIndex => _fluentPart.OperationIndex;

        public int? DestinationIndex => _fluentPart.DestinationIndex;

        /// <summary>
        /// Converts the zero-based index to one-based for display, so index 0 shows as 1; null
        /// stays null.
        /// </summary>
        public int? DestinationIndexToDisplay => _fluentPart.DestinationIndex == null ? null : _fluentPart.DestinationIndex + 1;

        public FluentPartReachability Reachability => _fluentPart.Reachability;

        public bool IsEnabled => true;

        public bool IsVisible => true;

        public bool ShouldExpandWidthBasedOnItemsBelowIt => true;

        public ExpantionMode ExpantionMode => ExpantionMode.Visible;

        #region Public properties for notification text

        /// <summary>
        /// Mirrors _fluentPartState.Active. It is set at construction and again on every
        /// ActiveStateChanged, and it decides whether the tooltip is suppressed.
        /// </summary>
        public bool LinqFeatureActive
        {
            get => _linqFeatureActive;
            set => Set(ref _linqFeatureActive, value, ()=> LinqFeatureActive);
        }

        public bool ShowToolTipMessge
        {
            get => _showToolTipMessge;
            set => Set(ref _showToolTipMessge, value, () => ShowToolTipMessge);
        }

        public string ToolTipMessge
        {
            get => _toolTipMessge;
            set => Set(ref _toolTipMessge , value, () => ToolTipMessge);
        }

        #endregion

        private ICommand _showFluentFlowCommand;
        private ICommand _selectNextIndexCommand;
        private ICommand _selectPreviousIndexCommand;

        public OpenFluentFlowPartContextData CommandContext => _openFluentFlowPartContextData;

        /// <summary>
        /// Built once on first access and cached. CanExecute defers to the injected command, and
        /// Execute does nothing while _listenToChanges is false.
        /// </summary>
        public ICommand SelectCommand =>
            _showFluentFlowCommand ??
            (_showFluentFlowCommand = new RelayCommand(param =>
            {
                if (!_listenToChanges)
                    return;
                _selectPartCommand.Execute(param);
            }, param => _selectPartCommand.CanExecute(param)));

        /// <summary>
        /// Next and previous also require this part to be selected, so their CanExecute is false
        /// for unselected parts even when the injected command allows it.
        /// </summary>
        public ICommand NextIndexCommand => _selectNextIndexCommand ?? (_selectNextIndexCommand = new RelayCommand(param =>
        {
            if (!_listenToChanges)
                return;
            _showNextPartAnnotationCommand.Execute(param);
        }, param => IsSelected &&  _showNextPartAnnotationCommand.CanExecute(param)));

        public ICommand PreviousIndexCommand => _selectPreviousIndexCommand ?? (_selectPreviousIndexCommand = new RelayCommand(param =>
        {
            if (!_listenToChanges)
                return;
            _showPreviousPartAnnotationCommand.Execute(param);
        }, param => IsSelected && _showPreviousPartAnnotationCommand.CanExecute(param)));

        /// <summary>
        /// Unlike the part subscriptions, this handler is not routed through ObserveOnDispatcher,
        /// so it runs on the thread that raises the state event.
        /// </summary>
        private void FluentPartStateOnActiveStateChanged(object sender, EventArgs eventArgs)
        {
            LinqFeatureActive = _fluentPartState.Active;
            UpdateToolTip();
        }

        public event EventHandler Disposing;

        /// <summary>
        /// Disposing is raised first, and then the state handler is released; the null-conditional
        /// calls tolerate having no subscribers and having no handler.
        /// </summary>
        public void Dispose()
        {
            Disposing?.Invoke(this, EventArgs.Empty);
            _listenToStateChanged?.Dispose();
        }

        /// <summary>
        /// When the feature is active or there is no part, the tooltip is hidden and cleared.
        /// Otherwise it is shown, and Calculated, TimeOut and Error with a non-blank message all
        /// give PressToEvaluateMessage. For example, an inactive feature with an Error evaluation
        /// whose message is blank gives ShowToolTipMessge true with a null ToolTipMessge.
        /// </summary>
        private void UpdateToolTip()
        {
            if (LinqFeatureActive || _fluentPart == null)
            {
                ShowToolTipMessge = false;
                ToolTipMessge = null;
                return;
            }

            ShowToolTipMessge = true;
            // Evaluation is dereferenced without a null check, so the part is expected to carry an
            // evaluation whenever the feature is inactive.
            if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.Calculated)
            {
                ToolTipMessge = PressToEvaluateMessage;
            }
            else if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.TimeOut)
            {
                ToolTipMessge = PressToEvaluateMessage;
            } 
            else if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.Error && !string.IsNullOrWhiteSpace(_fluentPart.Evaluation.Message))
            {
                ToolTipMessge = PressToEvaluateMessage;
            } 
            else
            {
                ToolTipMessge = null;
            }
        }
    }
}

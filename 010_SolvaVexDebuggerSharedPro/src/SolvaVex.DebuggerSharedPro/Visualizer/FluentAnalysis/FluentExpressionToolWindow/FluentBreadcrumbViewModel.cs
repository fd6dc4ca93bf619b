/*
 * Presents one FluentPart as a breadcrumb item for data binding, passing its values through
 * read-only properties and forwarding its change notifications. The constructor makes six filtered
 * subscriptions to the part's PropertyChanged event. Each matches one property name and re-raises
 * the matching view-model properties on the dispatcher, sending stream errors to
 * ErrorNotificationLogger.LogException. Three commands are built on first access and then cached.
 * Selection is routed to the shared SelectPartCommand and highlighting to the orchestrator, and
 * all three first check the _listenToChanges flag.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using SolvaVex.Infrastructure.DataValues.Extensions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    internal class FluentBreadcrumbViewModel : ObservableObject
    {
        /// <summary>
        /// Set by the creator and only passed through IsLast; nothing in this class computes it.
        /// </summary>
        private readonly bool _isLast;
        private readonly FluentPart _fluentPart;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly SelectPartCommand _selectPartCommand;
        private readonly OpenFluentFlowPartContextData _openFluentFlowPartContextData;
        private ICommand _showFluentFlowCommand;
        private ICommand _highlightFluentPartCommand;
        private ICommand _stopHighlightFluentPartCommand;
        /// <summary>
        /// Starts true through the flag's conversion from bool. Each command reads it as a bool and
        /// does nothing while it is false.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;

        public FluentBreadcrumbViewModel(FluentPart fluentPart, IFluentExpressionOrchestrator fluentOrchestrator,
            SelectPartCommand selectPartCommand, bool isLast)
        {
            _fluentPart = fluentPart;
            _fluentOrchestrator = fluentOrchestrator;
            // Built once per part, so CommandContext hands the same instance to every binding that
            // asks.
            _openFluentFlowPartContextData = new OpenFluentFlowPartContextData(fluentPart);
            _selectPartCommand = selectPartCommand;
            _isLast = isLast;

            // Each stream adds its own handler to PropertyChanged and lets through only events
            // whose name equals the one returned by GetString.Of. ObserveOnDispatcher moves the
            // re-raise onto the dispatcher, so the part's event may come from any thread.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.DestinationCount))
                .ObserveOnDispatcher().Subscribe(
                    pattern =>
                    {
                        // A DestinationCount change refreshes Count and also IsEnabled, so
                        // bindings on both re-read their values.
                        RaisePropertyChanged(GetString.Of(() => Count));
                        RaisePropertyChanged(GetString.Of(() => IsEnabled));
                    }, ErrorNotificationLogger.LogException);
            // SourceIndex has no view-model property of its own; a change to it only refreshes
            // IsEnabled.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern => pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.SourceIndex))
                .ObserveOnDispatcher().Subscribe(
                    pattern => RaisePropertyChanged(GetString.Of(() => IsEnabled)), ErrorNotificationLogger.LogException);
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern => pattern.EventArgs.PropertyName ==
                               GetString.Of(() => _fluentPart.SelectedIndexThrowException))
                .ObserveOnDispatcher().Subscribe(
                    pattern => RaisePropertyChanged(GetString.Of(() => SelectedIndexThrowException)),
                    ErrorNotificationLogger.LogException);
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern =>
                        pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.Reachability))
                .ObserveOnDispatcher().Subscribe(
                    pattern =>
                        RaisePropertyChanged(GetString.Of(() => Reachability)),
                    ErrorNotificationLogger.LogException);

            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern =>
                        pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.IsHighlighted))
                .ObserveOnDispatcher().Subscribe(
                    pattern =>
                        RaisePropertyChanged(GetString.Of(() => IsHighlighted)),
                    ErrorNotificationLogger.LogException);

            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => _fluentPart.PropertyChanged += h, h => _fluentPart.PropertyChanged -= h).Where(
                    pattern =>
                        pattern.EventArgs.PropertyName == GetString.Of(() => _fluentPart.IsSelected))
                .ObserveOnDispatcher().Subscribe(
                    pattern =>
                    {
                        // A selection change also refreshes Reachability, so a binding on it
                        // re-reads the part's value each time IsSelected flips.
                        RaisePropertyChanged(GetString.Of(() => IsSelected));
                        RaisePropertyChanged(GetString.Of(() => Reachability));
                    },
                    ErrorNotificationLogger.LogException);
        }

        #region Binding Properties

        /// <summary>
        /// Passed through as is, so it is null whenever the part's DestinationCount is null.
        /// </summary>
        public int? Count => _fluentPart.DestinationCount;

        public bool SelectedIndexThrowException => _fluentPart.SelectedIndexThrowException;

        public string Header => _fluentPart.OperationName;

        public bool IsSelected => _fluentPart.IsSelected;

        public bool IsHighlighted => _fluentPart.IsHighlighted;

        public int OperationIndex => _fluentPart.OperationIndex;

        public FluentPartReachability Reachability => _fluentPart.Reachability;

        public bool IsLast => _isLast;

        /// <summary>
        /// Fixed at true; the IsEnabled notifications raised above make bindings re-read this same
        /// value.
        /// </summary>
        public bool IsEnabled => true;

        public bool IsVisible => true;

        /// <summary>
        /// Returns false for any argument, so no view model counts as a child of a breadcrumb.
        /// </summary>
        public bool IsParentOf(IInterlineViewModel childViewModel)
        {
            return false;
        }

        /// <summary>
        /// Fixed, so the breadcrumb reports one expansion mode whatever the part's state.
        /// </summary>
        public ExpantionMode ExpantionMode
        {
            get { return ExpantionMode.AlwaysExpanded; }
        }

        #endregion

        #region Context Commands

        public OpenFluentFlowPartContextData CommandContext => _openFluentFlowPartContextData;

        #endregion

        /// <summary>
        /// Its backing field is _showFluentFlowCommand. Execute returns early when the flag is off
        /// or the part is already selected, so invoking it on the selected crumb does not run the
        /// shared command again. CanExecute defers entirely to the shared command with the same
        /// parameter.
        /// </summary>
        public ICommand SelectPartCommand
        {
            get
            {
                return _showFluentFlowCommand ?? (_showFluentFlowCommand = new RelayCommand((param) =>
                {
                    if (!_listenToChanges) return;
                    if (_fluentPart.IsSelected) return;
                    _selectPartCommand.Execute(param);
                }, (param) => _selectPartCommand.CanExecute(param)));
            }
        }

        public ICommand HighlightFluentPartCommand
        {
            get
            {
                // Always executable. Execute ignores its parameter and hands this crumb's part to
                // the orchestrator.
                return _highlightFluentPartCommand ?? (_highlightFluentPartCommand = new RelayCommand((param) =>
                {
                    if (!_listenToChanges) return;
                    _fluentOrchestrator.HighlightPart(_fluentPart);
                }, (param) => true));
            }
        }

        public ICommand StopHighlightFluentPartCommand
        {
            get
            {
                return _stopHighlightFluentPartCommand ?? (_stopHighlightFluentPartCommand = new RelayCommand((param) =>
                {
                    if (!_listenToChanges) return;
                    // Passing null is how this command clears the highlight. It pairs with
                    // HighlightFluentPartCommand, which sets the highlight to this part.
                    _fluentOrchestrator.HighlightPart(null);
                }, (param) => true));
            }
        }
    }
}

/*
 * Turns the PredictOrchestrator's events into bindable flags for the floating prediction panel:
 * on/off, in progress, partly faulted and completely faulted. It also exposes commands to toggle
 * prediction and glance mode, and reports whether the debuggee runs .NET Core 2.1 or 2.2. The
 * constructor routes the orchestrator events through Rx subscriptions held in one
 * CompositeDisposable, which Dispose releases. Start separately hooks settings changes so the
 * properties backed by settings re-notify. The framework check is cached per debug session and
 * cleared each time the debug controller enters design mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Package.Menus.MenuCommands;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Settings;
using DebuggerShared.SettingsStore;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Dialogs.Options;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization;
using EnvDTE;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    /// <summary>
    /// MEF shares a single instance, so every importer sees the same flags and subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PredictEndOfMethodViewModel : ObservableObject, IStartable
    {
        public ICommand TogglePredictStatus { get; }

        public ICommand ToggleGlanceStatus { get; }

        public bool IsMenuOpen { get; set; }

        /// <summary>
        /// Rebuilt on every read: asks the glance menu factory for items against a placeholder
        /// "Show All" context that has no value, and wraps each item as a 16 by 16 control, so each
        /// read yields new control instances.
        /// </summary>
        public IEnumerable<Control> GlanceOptions
        {
            get
            {
                var contextMenuInfo =
                    new ExpressionTextAndValue
                        (SolvaVexContext.Other, "Show All", string.Empty, MissingDataValue.Instance);
                return _glanceMenuFactory.GetMenuItems(contextMenuInfo).Select(vm => vm.CreateControl(16d, 16d)).ToList();
            }
        }

        /// <summary>
        /// True only when prediction is enabled in settings and the VS 15 update 7 check passes;
        /// the settings listener re-notifies it when IsPredictionEnabled changes.
        /// </summary>
        public bool IsPredictUIVisibile =>
            IsPredictEnabled && VisualStudioVersions.GetIsVS15Update7OrLater();

        public bool IsPredictEnabled => BugAidSettings.Default.IsPredictionEnabled;

        private bool _isPredictOn;

        public bool IsPredictOn
        {
            get => _isPredictOn;
            private set => Set(ref _isPredictOn, value);
        }

        /// <summary>
        /// Glance counts as on only when GlanceMode is 1; ToggleGlanceMode writes 3 to turn it off,
        /// and any other stored value also reads as off.
        /// </summary>
        public bool IsGlanceOn => BugAidSettings.Default.GlanceMode == 1;

        public bool IsDotNetCore
        {
            get
            {
                // A null cache means the value has not been computed this session; in design mode
                // false is returned without caching, so the first read after a session starts
                // still runs the framework check.
                if (_isDotNetCore21Or22 == null)
                {
                    // if _isDotNetCore21Or22 hasn't been assigned before
                    if (_debugController?.CurrentDebuggerMode == dbgDebugMode.dbgDesignMode)
                        // the UI is getting its value on ctor, at the point the debug mode is not yet set, let's return false
                        return false;

                    // else, initialize _isDotNetCore21Or22
                    IsDotNetCore21Or22();
                }

                return _isDotNetCore21Or22.Value;
            }
        }

        /// <summary>
        /// Cache behind IsDotNetCore; null until first computed, and reset to null on each
        /// EnterDesignMode.
        /// </summary>
        bool? _isDotNetCore21Or22;

        void IsDotNetCore21Or22()
        {
            // A null controller or an empty framework name yields false; otherwise the name must
            // contain "NETCoreApp" plus "v2.1" or "v2.2", so NETCoreApp with v2.2 gives true and
            // NETCoreApp with v3.0 gives false.
            var framework = _debugController?.SessionInfo.Value.Framework.Item1;
            if (string.IsNullOrEmpty(framework))
            {
                _isDotNetCore21Or22 = false;
                return;
            }

            _isDotNetCore21Or22 = framework.Contains("NETCoreApp") && (framework.Contains("v2.1") || framework.Contains("v2.2"));
        }

        bool _isPredictionInProgress;

        /// <summary>
        /// Set from the merged started/ended/status stream; while it is true, TogglePredictStatus
        /// reports that it cannot execute.
        /// </summary>
        public bool IsPredictionInProgress
        {
            get => _isPredictionInProgress;
            private set => Set(ref _isPredictionInProgress, value);
        }

        string _predictionErrors;

        public string PredictionErrors
        {
            get => _predictionErrors;
            private set
            {
                // IsPredictPartiallyFaulted is derived from this property and from
                // IsPredictCompletelyFaulted, so each of their setters raises its change as well.
                Set(ref _predictionErrors, value);
                RaisePropertyChanged(nameof(IsPredictPartiallyFaulted));
            }
        }

        private Lazy<VsSDKExpressionEvaluator> _expressionEvaluator =new Lazy<VsSDKExpressionEvaluator>(() => new VsSDKExpressionEvaluator());

        public bool CanWaitForIdle { get; } = true;

        /// <summary>
        /// Any result other than an explicit false from the settings check counts as enabled.
        /// </summary>
        public bool IsSolvaVexEnabled => BugAidSettings.Default.IsSolvaVexEnabled(GlanceModeSettings.Default) != false;

        /// <summary>
        /// Partial means error text is present but the run was not a total failure: an error
        /// message with the complete-fault flag false gives true, and the same message with the
        /// flag true gives false.
        /// </summary>
        public bool IsPredictPartiallyFaulted => !string.IsNullOrWhiteSpace(PredictionErrors) &&
            !IsPredictCompletelyFaulted;

        bool _isPredictCompletelyFaulted;

        public bool IsPredictCompletelyFaulted
        {
            get => _isPredictCompletelyFaulted;
            private set
            {
                Set(ref _isPredictCompletelyFaulted, value);
                RaisePropertyChanged(nameof(IsPredictPartiallyFaulted));
            }
        }

        readonly SafeDebuggerShared.Visualizer.Controller.DebugController _debugController;

        readonly OptionWindowProviderFactory _optionWindowProviderFactory;
        readonly CompleteExpressionViewModelRepository _repository;
        private readonly GlanceMenuFactory _glanceMenuFactory;
        private readonly PredictOrchestrator _predictOrchestrator;
        private readonly IDisposable _disposables;

        void OnPredictionStatusChanged(bool isPredictOn)
        {
            IsPredictOn = isPredictOn;
        }
        
        void OnPredictionResultUpdated(PredictEvaluationDoneEventArgs args)
        {
            // True when the evaluation explicitly failed or its result status is Failure; null
            // args make both comparisons false, so the flag clears.
            IsPredictCompletelyFaulted = args?.Succeeded == false ||
                args?.PredictionResult.Status == PredictionResultStatus.Failure;
        }

        [ImportingConstructor]
        public PredictEndOfMethodViewModel(
            PredictOrchestrator predictOrchestrator,
            GlanceMenuFactory glanceMenuFactory,
            CompleteExpressionViewModelRepository repository,
            OptionWindowProviderFactory optionWindowProviderFactory, DebugController debugController)
        {
            // Any exception is logged without showing UI and is swallowed so that composition
            // continues; fields not yet assigned at that point keep their defaults.
            try
            {
                _debugController = debugController;
                // Resetting the cache here lets the next session recompute the framework; the
                // notification makes bindings reread IsDotNetCore, which reads false while in
                // design mode.
                _debugController.EnterDesignMode += (_,__)=>
                {
                    _isDotNetCore21Or22 = null; // reset _isDotNetCore21Or22 for the next debug session
                    RaisePropertyChanged(nameof(IsDotNetCore)); // update the value of IsDotNetCore
                };

                _repository = repository;
                _glanceMenuFactory = glanceMenuFactory;
                _predictOrchestrator = predictOrchestrator;
                _optionWindowProviderFactory = optionWindowProviderFactory;

                TogglePredictStatus = new RelayCommand(_ => _predictOrchestrator.TogglePrediction(), _ => !IsPredictionInProgress);
                ToggleGlanceStatus = new RelayCommand(_ => ToggleGlanceMode(), _ => true);

                // Seeds the on/off state from the orchestrator, because status events report only
                // later changes.
                IsPredictOn = _predictOrchestrator.IsPredictEnabled;

                // Each FromEventPattern attaches its handler on subscribe and detaches it on
                // dispose; Retry resubscribes after an error so the stream keeps flowing.
                var predictStartedChanged = Observable.FromEventPattern<EventHandler<PredictStartedEventArgs>, PredictStartedEventArgs>(
                                            eventHandler => _predictOrchestrator.PredictStarted += eventHandler,
                                            eventHandler => _predictOrchestrator.PredictStarted -= eventHandler)
                                            .Select(pattern => pattern.EventArgs)
                                            .Retry();

                var predictEndChanged = Observable.FromEventPattern<EventHandler<PredictEndedEventArgs>, PredictEndedEventArgs>(
                                            eventHandler => _predictOrchestrator.PredictEnded += eventHandler,
                                            eventHandler => _predictOrchestrator.PredictEnded -= eventHandler)
                                            .Select(pattern => pattern.EventArgs)
                                            .Retry();

                var predictStatusChanged = Observable.FromEventPattern<EventHandler<PredictStatusEventArgs>, PredictStatusEventArgs>(
                                               eventHandler => _predictOrchestrator.PredictStatusChanged += eventHandler,
                                               eventHandler => _predictOrchestrator.PredictStatusChanged -= eventHandler)
                                               .Select(pattern => pattern.EventArgs)
                                               .Retry();

                var disposableBucket = new CompositeDisposable();
                disposableBucket.Add(predictStatusChanged.Select(args => args.IsPredictOn).Subscribe(OnPredictionStatusChanged));
                // In progress takes the latest signal: started gives true, ended gives false, and
                // prediction switched off gives false, so turning prediction off mid-run clears
                // the busy flag even without an ended event.
                disposableBucket.Add(predictStartedChanged.Select(_ => true)
                                       .Merge(predictEndChanged.Select(_ => false))
                                       .Merge(predictStatusChanged.Where(args => !args.IsPredictOn).Select(_ => false))
                                       .Retry()
                                       .Subscribe(isPredictInProgress => IsPredictionInProgress = isPredictInProgress));

                // This separate PredictEnded subscription records the outcome: a Failure status
                // sets the complete-fault flag, and every end overwrites PredictionErrors with the
                // result's message.
                disposableBucket.Add(Observable.FromEventPattern<EventHandler<PredictEndedEventArgs>, PredictEndedEventArgs>(
                                                eventHandler => _predictOrchestrator.PredictEnded += eventHandler,
                                                eventHandler => _predictOrchestrator.PredictEnded -= eventHandler)
                                                .Select(pattern => pattern.EventArgs)
                                                .Select(args => args?.PredictionResult).Retry()
                                                      .Subscribe(predictResult =>
                                                      {
                                                          if (predictResult.Status == PredictionResultStatus.Failure)
                                                          {
                                                              // set completely faulted flag to true
                                                              IsPredictCompletelyFaulted = true;
                                                          }

                                                          PredictionErrors = predictResult.ErrorMessage;
                                                      }));

                // Evaluation-done events can set or clear the complete-fault flag independently of
                // PredictEnded.
                disposableBucket.Add(Observable.FromEventPattern<EventHandler<PredictEvaluationDoneEventArgs>, PredictEvaluationDoneEventArgs>(
                                                eventHandler => _predictOrchestrator.ExpressionEvaluationDone += eventHandler,
                                                eventHandler => _predictOrchestrator.ExpressionEvaluationDone -= eventHandler)
                                                .Select(pattern => pattern.EventArgs)
                                                .Subscribe(OnPredictionResultUpdated));
                // Kept so that Dispose releases every subscription at once, detaching all the
                // orchestrator handlers.
                _disposables = disposableBucket;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Settings hooks are installed here rather than in the constructor, so settings-driven
        /// notifications begin only once Start is called.
        /// </summary>
        public void Start()
        {
            RegisterToSettingsChanged();
        }

        private void RegisterToSettingsChanged()
        {
            // Only GlanceMode and IsPredictionEnabled changes re-notify; changes to other settings
            // are ignored.
            BugAidSettings.Default.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == nameof(BugAidSettings.Default.GlanceMode))
                {
                    RaisePropertyChanged(nameof(IsGlanceOn));
                    RaisePropertyChanged(nameof(IsSolvaVexEnabled));
                }

                if (args.PropertyName == nameof(BugAidSettings.Default.IsPredictionEnabled))
                {
                    RaisePropertyChanged(nameof(IsPredictUIVisibile));
                }
            };
        }

        private void ToggleGlanceMode()
        {
            // Stored 1 becomes 3 and IsGlanceOn turns false; any other value becomes 1. The
            // setting is saved and the repository is asked to update before the UI is notified.
            BugAidSettings.Default.GlanceMode = IsGlanceOn ? 3 : 1;
            BugAidSettings.Default.Save();
            _repository.RequestUpdate();

            RaisePropertyChanged(nameof(IsGlanceOn));
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }

        public void OnShowHUDOptionsClick()
        {
            var optionWindowProvider = _optionWindowProviderFactory.GetOptionWindowProvider();
            // Show the options window at the SolvaVex tab to see hud specific options
            optionWindowProvider.ShowOptions(OptionsTabEnum.solvaVex);
        }
    }
}

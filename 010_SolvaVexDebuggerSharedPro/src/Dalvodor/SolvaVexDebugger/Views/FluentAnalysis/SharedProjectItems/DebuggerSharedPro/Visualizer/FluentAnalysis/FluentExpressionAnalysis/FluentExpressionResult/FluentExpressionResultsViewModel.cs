/*
 * Backs a tool window that shows the results of one step of a fluent call chain as source,
 * projection and destination watch trees, with connection lines between their nodes. Nearly all
 * display work is handed to a swappable OperationResultsBaseState, which
 * SetOperationResultViewModel picks from the selected part's representation type and pin status. A
 * change of selected or pinned part in IFluentPartState moves the location-change subscription to
 * the new part and, while Active, rebuilds the view in a fixed order: fire FluentPartChanging,
 * clear connections, rebuild breadcrumbs, replace the state, show results, set the selection, then
 * fire FluentPartChanged. Node and search commands are routed to the current state only while the
 * view is Active and the _listenToChanges guard allows it. _clearingDataFlag is raised during
 * ClearData so that trees reset by the state do not trigger selection refreshes. When the debugger
 * enters design mode or run mode, the view is cleared and emptied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
// P_F_A is the probe's namespace (this alias named a namespace no source holds): using P_F_A = SolvaVex.Misc.SolvaVexMisc.FluentAnalysis.FluentOperationsAnalysis;
using HudFluentPartChangedEventArgs = SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentPartChangedEventArgs;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using EventArgs = System.EventArgs;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>
    /// With the Shared creation policy, MEF hands the same instance to every importer, so the
    /// current state, the trees and the flags are common to all of them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionResultsViewModel : ObservableObject
    {
        #region Constructor

        /// <summary>
        /// This is only the requested flag; the Active getter also requires the dispatcher to
        /// report the results as visible.
        /// </summary>
        private bool _active;
        private string _scalarResults;
        private string _warningOnBottom;
        /// <summary>
        /// Only the public setters below write these arrays; nothing in this class assigns them.
        /// </summary>
        private IDataValue[] _valuesToShowInSourceWatchControl;
        private IDataValue[] _valuesToShowInProjectionWatchControl;
        private IDataValue[] _valuesToShowInDestinationWatchControl;
        /// <summary>
        /// Assigning any of these trees through its property recounts its top-level items and,
        /// unless data is being cleared, asks the current state to refresh its selection.
        /// </summary>
        private WatchTree.Model.WatchTree _sourceTreeViewModel;
        private WatchTree.Model.WatchTree _projectionTreeViewModel;
        private WatchTree.Model.WatchTree _destinationTreeViewModel;
        private FluentExpressionResultDisplayType _resultDisplayType;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly SelectPartCommand _fluentPartCommand;
        /// <summary>
        /// The dispatcher is resolved on the first read of VisibilityChanger, which happens from
        /// Active's getter or when Active is set to false.
        /// </summary>
        private readonly Lazy<IFluentPartResultsViewerDispatcher> _lazyFluentPartResultsViewerDispatcher;
        private readonly IFlowExecutionService _flowExecutionService;
        /// <summary>
        /// The constructor assigns a NoResultsState before any handler is attached, so later
        /// handlers call the state without checking it for null.
        /// </summary>
        private OperationResultsBaseState _operationResultsCurrentState;
        /// <summary>
        /// A count is null when its tree, root or child collection is missing, which also makes the
        /// matching items message empty.
        /// </summary>
        private int? _sourceTreeItemsCount;
        private int? _selectedSourceTreeItemsCount;
        private int? _projectionTreeItemsCount;
        private int? _selectedProjectionTreeItemsCount;
        private int? _destinationTreeItemsCount;
        private int? _selectedDestinationTreeItemsCount;
        /// <summary>
        /// This collection is readonly and SetBreadCrumbs rebuilds it in place, so bindings keep
        /// the same instance.
        /// </summary>
        private readonly ObservableCollection<FluentBreadcrumbViewModel> _breadcrumbsCollection = new ObservableCollection<FluentBreadcrumbViewModel>();
        /// <summary>
        /// ClearAllConnection empties these collections in place; the internal setters can swap in
        /// another instance, and later clears act on whichever one is current.
        /// </summary>
        private ObservableCollection<WatchTreeNodesConnection> _sourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>();
        private ObservableCollection<WatchTreeNodesConnection> _sourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>();
        private ObservableCollection<WatchTreeNodesConnection> _projectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>();
        private ICommand _sourceNodeSelectedCommand;
        private ICommand _projectioNodeSelectedCommand;
        private ICommand _destinationNodeSelectedCommand;
        /// <summary>
        /// This guard is read through its implicit bool conversion. The node commands take it for
        /// the duration of a state call, and the location-change handler and the other commands
        /// return early while it is false.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;
        /// <summary>
        /// While this flag is true, the tree property setters skip SetSelectionDifferedExecution.
        /// ClearData raises it.
        /// </summary>
        private readonly DisposableBooleanFlag _clearingDataFlag = false;

        /// <summary>
        /// Dependencies are stored first, because every handler attached later reads them. The
        /// state must be set before ClearAndHideToolwindow, which calls
        /// OperationResultsCurrentState.ClearData.
        /// </summary>
        [ImportingConstructor]
        public FluentExpressionResultsViewModel(IFluentExpressionOrchestrator fluentOrchestrator,
                                                       IFluentPartState fluentPartState,
                                                       SelectPartCommand fluentPartCommand,
                                                       Lazy<IFluentPartResultsViewerDispatcher>
                                                               lazyFluentPartResultsViewerDispatcher,
                                                       IFlowExecutionService flowExecutionService,
                                                       [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers)
        {
            // An exception in this block is logged without any UI and does not stop construction,
            // so the instance exists with only the fields assigned before the failure.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _fluentPartCommand = fluentPartCommand;
                _lazyFluentPartResultsViewerDispatcher = lazyFluentPartResultsViewerDispatcher;
                _flowExecutionService = flowExecutionService;
                // Every imported observer forwards its star changes to OnStarsChanged, which
                // copies them into the other trees shown here.
                foreach (var observer in starsChangedObservers)
                {
                    observer.StarsChanged += OnStarsChanged;
                }

                OperationResultsCurrentState = new NoResultsState(this);
                ClearAndHideToolwindow();
                _fluentPartState.SelectedPartChanged += OnSelectedPartChanged;
                RegisterToPinnedPartChanged();
                // Leaving a debug session or resuming execution empties the display, because the
                // shown values no longer match a break state.
                VisualStudioEvents.PreviewDebuggerEnterDesignMode += (a, b) => ClearAndHideToolwindow();
                VisualStudioEvents.DebuggerEnterRunMode += (a, b) => ClearAndHideToolwindow();
            }
            catch (Exception exp)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exp);
            }
        }

        /// <summary>
        /// A pin change reuses the selected-part handler with the same part as both old and new.
        /// The handler removes and then re-adds the location handler on that part, which leaves a
        /// single subscription. If Active, it then refills the view so that
        /// SetOperationResultViewModel can choose a multi-operation state against the pin.
        /// </summary>
        private void RegisterToPinnedPartChanged()
        {
            _fluentPartState.PinnedPartChanged +=
                    (s, e) => OnSelectedPartChanged(this, new HudFluentPartChangedEventArgs(SelectedPart, SelectedPart));
        }

        /// <summary>
        /// This only clears the pin stored in the shared part state.
        /// </summary>
        internal void ClearPinnedItem() => _fluentPartState.PinnedPart = null;

        /// <summary>
        /// The new star status is copied to each tree except the one where the star was toggled,
        /// which avoids updating that tree a second time. Trees that are null are skipped. For
        /// example, a star set in the source tree updates the projection and destination trees.
        /// </summary>
        private void OnStarsChanged(object sender, StarsChangedEventArgs e)
        {
            var relevantTrees = new[] { _sourceTreeViewModel, _destinationTreeViewModel, _projectionTreeViewModel };
            foreach (var solvaVexViewModel in relevantTrees)
            {
                if (!ReferenceEquals(solvaVexViewModel, e.OriginatingTree))
                {
                    solvaVexViewModel?.UpdateToReflectStarsChanged(e.Expression, e.NewStarStatus);
                }
            }
        }

        /// <summary>
        /// The display type is set to Empty before the state clears its data.
        /// </summary>
        private void ClearAndHideToolwindow()
        {
            ResultDisplayType = FluentExpressionResultDisplayType.Empty;
            OperationResultsCurrentState.ClearData();
        }

        #endregion Constructor

        #region Parts State Handling

        public IFluentPartState FluentPartState => _fluentPartState;

        /// <summary>
        /// FluentPartChanging fires before the view is rebuilt. FluentPartChanged fires afterwards
        /// with the navigation type and the previous and new display types.
        /// </summary>
        public event EventHandler FluentPartChanging;
        public event EventHandler<FluentPartChangedEventArgs> FluentPartChanged;


        /// <summary>
        /// The location-change subscription always moves from the old part to the new one, even
        /// while the view is inactive, so that moves of the selected part are tracked. The view is
        /// rebuilt only while Active.
        /// </summary>
        private void OnSelectedPartChanged(object sender, HudFluentPartChangedEventArgs e)
        {
            var oldPart = e.OldValue;
            if (oldPart != null)
            {
                oldPart.LocationChanged -= OnSelectedPartLocationChanged;
            }

            var newPart = e.NewValue;
            if (newPart != null)
            {
                newPart.LocationChanged += OnSelectedPartLocationChanged;
            }

            if (Active)
            {
                FillValuesToShowBasedOnSelectedPart(e.OldValue, e.NewValue);
            }
        }

        /// <summary>
        /// The handler ignores location changes during a guarded command, while inactive, or when
        /// nothing is selected. Otherwise the current state re-syncs its selection to the part.
        /// </summary>
        private void OnSelectedPartLocationChanged(object sender, System.EventArgs e)
        {
            if (!_listenToChanges) return;
            if (!Active) return;
            if (SelectedPart == null) return;
            OperationResultsCurrentState.UpdateSelectionBySelectedPart();
        }

        #endregion Parts State Handling

        #region Properties

        /// <summary>
        /// The getter is false whenever the dispatcher reports the results as hidden, even if
        /// _active is true. The setter clears or fills the data before the backing field changes.
        /// When it deactivates, it hides the results only after the field is stored.
        /// </summary>
        public bool Active
        {
            get { return _active && VisibilityChanger.IsVisible; }
            set
            {
                if (!value)
                {
                    ClearData();
                }
                else
                {
                    FillValuesToShowBasedOnSelectedPart();
                }

                Set(ref _active, value, () => Active);
                if (!_active)
                {
                    VisibilityChanger.HideResult();
                }
            }
        }

        public ObservableCollection<FluentBreadcrumbViewModel> BreadcrumbsCollection => _breadcrumbsCollection;

        /// <summary>
        /// Every read asks the part state for the selected part's analyzer, which that state gets
        /// or creates.
        /// </summary>
        public FlowGraphAnalyzer GraphAnalyzer => _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();

        public IFluentExpressionOrchestrator FluentOrchestrator => _fluentOrchestrator;

        public IFlowExecutionService FlowExecutionService => _flowExecutionService;

        private IFluentPartState PartsState => _fluentPartState;

        /// <summary>
        /// The private setter raises PropertyChanged, so replacing the state in
        /// SetOperationResultViewModel notifies bindings.
        /// </summary>
        [NotNull]
        public OperationResultsBaseState OperationResultsCurrentState
        {
            get => _operationResultsCurrentState;
            private set => Set(ref _operationResultsCurrentState, value, () => OperationResultsCurrentState);
        }

        public FluentPart SelectedPart => _fluentPartState.SelectedPart;

        public FluentExpressionResultDisplayType ResultDisplayType
        {
            get => _resultDisplayType;
            set
            {
                Set(ref _resultDisplayType, value, () => ResultDisplayType);
            }
        }

        /// <summary>
        /// The guard is exposed so that other objects can read or toggle the same flag the commands
        /// use.
        /// </summary>
        public DisposableBooleanFlag ListenToChanges => _listenToChanges;

        public IDataValue[] ValuesToShowInSourceWatchControl
        {
            get => _valuesToShowInSourceWatchControl;
            set => Set(ref _valuesToShowInSourceWatchControl, value, () => ValuesToShowInSourceWatchControl);
        }
        public IDataValue[] ValuesToShowInProjectionWatchControl
        {
            get => _valuesToShowInProjectionWatchControl;
            set => Set(ref _valuesToShowInProjectionWatchControl, value, () => ValuesToShowInProjectionWatchControl);
        }
        public IDataValue[] ValuesToShowInDestinationWatchControl
        {
            get => _valuesToShowInDestinationWatchControl;
            set => Set(ref _valuesToShowInDestinationWatchControl, value, () => ValuesToShowInDestinationWatchControl);
        }

        /// <summary>
        /// The steps run in order: store the tree, recount it, then ask the state to refresh its
        /// selection unless ClearData is running. For example, a root with 3 children gives a count
        /// of 3 and the message "Items".
        /// </summary>
        public WatchTree.Model.WatchTree SourceTreeViewModel
        {
            get => _sourceTreeViewModel;
            set
            {
                Set(ref _sourceTreeViewModel, value, () => SourceTreeViewModel);
                SourceTreeItemsCount = GetTreeItemsCount(SourceTreeViewModel);
                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        public WatchTree.Model.WatchTree ProjectionTreeViewModel
        {
            get => _projectionTreeViewModel;
            set
            {
                Set(ref _projectionTreeViewModel, value, () => ProjectionTreeViewModel);
                ProjectionTreeItemsCount = GetTreeItemsCount(ProjectionTreeViewModel);
                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        public WatchTree.Model.WatchTree DestinationTreeViewModel
        {
            get => _destinationTreeViewModel;
            set
            {
                Set(ref _destinationTreeViewModel, value, () => DestinationTreeViewModel);
                DestinationTreeItemsCount = GetTreeItemsCount(DestinationTreeViewModel);
                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly can swap the collection that the
        /// connection lines bind to.
        /// </summary>
        public ObservableCollection<WatchTreeNodesConnection> SourceToProjectionConnections
        {
            get => _sourceToProjectionConnections;
            internal set => Set(ref _sourceToProjectionConnections, value);
        }

        public ObservableCollection<WatchTreeNodesConnection> ProjectionToDestinationConnections
        {
            get => _projectionToDestinationConnections;
            internal set => Set(ref _projectionToDestinationConnections, value);
        }

        public ObservableCollection<WatchTreeNodesConnection> SourceToDestinationConnections
        {
            get => _sourceToDestinationConnections;
            internal set => Set(ref _sourceToDestinationConnections, value);
        }

        /// <summary>
        /// Set returns whether the value changed, so SourceItemsMessage is re-raised only on a real
        /// change: null to 5 raises it, 5 to 5 does not.
        /// </summary>
        public int? SourceTreeItemsCount
        {
            get => _sourceTreeItemsCount;
            private set
            {
                if (Set(ref _sourceTreeItemsCount, value))
                {
                    RaisePropertyChanged(() => SourceItemsMessage);
                }
            }
        }

        /// <summary>
        /// The message carries only the label for the count: an empty string for null, "Item" for
        /// 1, and "Items" for every other value, including 0.
        /// </summary>
        public string SourceItemsMessage => GetItemsString(_sourceTreeItemsCount);

        /// <summary>
        /// ClearAllConnection resets this to null; it is the only writer in this class.
        /// </summary>
        public int? SelectedSourceTreeItemsCount
        {
            get => _selectedSourceTreeItemsCount;
            internal set => Set(ref _selectedSourceTreeItemsCount, value);
        }

        public int? ProjectionTreeItemsCount
        {
            get => _projectionTreeItemsCount;
            private set
            {
                if (Set(ref _projectionTreeItemsCount, value))
                {
                    RaisePropertyChanged(() => ProjectionItemsMessage);
                }
            }
        }

        public string ProjectionItemsMessage => GetItemsString(_projectionTreeItemsCount);

        public int? SelectedProjectionTreeItemsCount
        {
            get => _selectedProjectionTreeItemsCount;
            internal set => Set(ref _selectedProjectionTreeItemsCount, value);
        }

        public int? DestinationTreeItemsCount
        {
            get => _destinationTreeItemsCount;
            private set
            {
                if (Set(ref _destinationTreeItemsCount, value))
                {
                    RaisePropertyChanged(() => DestinationItemsMessage);
                }
            }
        }

        public string DestinationItemsMessage => GetItemsString(_destinationTreeItemsCount);

        public int? SelectedDestinationTreeItemsCount
        {
            get => _selectedDestinationTreeItemsCount;
            internal set => Set(ref _selectedDestinationTreeItemsCount, value);
        }

        public string ScalarResults
        {
            get => _scalarResults;
            set => Set(ref _scalarResults, value, () => ScalarResults);
        }

        /// <summary>
        /// Every read goes through the Lazy, so the first read builds the dispatcher.
        /// </summary>
        private IFluentPartResultsViewerDispatcher VisibilityChanger => _lazyFluentPartResultsViewerDispatcher.Value;

        public string WarningOnBottom
        {
            get => _warningOnBottom;
            set => Set(ref _warningOnBottom, value, () => WarningOnBottom);
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// One RelayCommand is created on first read and then cached. It runs only while Active and
        /// while the guard is up. It clears the connections and passes the clicked parameter
        /// unchanged to the state, with the guard held by a using scope until the state call
        /// returns.
        /// </summary>
        public ICommand SourceNodeSelectedCommand
        {
            get
            {
                if (_sourceNodeSelectedCommand == null)
                {
                    _sourceNodeSelectedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnSourceNodeSelected(param);
                        }
                    });
                }
                return _sourceNodeSelectedCommand;
            }
        }

        /// <summary>
        /// The projection-tree counterpart of SourceNodeSelectedCommand, routed to
        /// OnProjectedNodeSelected.
        /// </summary>
        public ICommand ProjectioNodeSelectedCommand
        {
            get
            {
                if (_projectioNodeSelectedCommand == null)
                {
                    _projectioNodeSelectedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnProjectedNodeSelected(param);
                        }
                    });
                }
                return _projectioNodeSelectedCommand;
            }
        }

        public ICommand DestinationNodeSelectedCommand
        {
            get
            {
                if (_destinationNodeSelectedCommand == null)
                {
                    _destinationNodeSelectedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnDestinationNodeSelected(param);
                        }
                    });
                }
                return _destinationNodeSelectedCommand;
            }
        }

        private ICommand _updateAfterSourceTreeSearchEndedCommand;
        /// <summary>
        /// Search-ended commands do nothing while the orchestrator is updating the selected part.
        /// Unlike the node commands, they do not take the guard while calling the state.
        /// </summary>
        public ICommand UpdateAfterSourceTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterSourceTreeSearchEndedCommand == null)
                {
                    _updateAfterSourceTreeSearchEndedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart)
                        {
                            return;
                        }

                        ClearAllConnection();
                        OperationResultsCurrentState.UpdateAfterSourceTreeSearchEnded();
                    });
                }
                return _updateAfterSourceTreeSearchEndedCommand;
            }
        }

        private ICommand _updateAfterProjectionTreeSearchEndedCommand;
        public ICommand UpdateAfterProjectionTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterProjectionTreeSearchEndedCommand == null)
                {
                    _updateAfterProjectionTreeSearchEndedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart)
                        {
                            return;
                        }
                        ClearAllConnection();
                        OperationResultsCurrentState.UpdateAfterProjectionTreeSearchEnded();
                    });
                }
                return _updateAfterProjectionTreeSearchEndedCommand;
            }
        }

        private ICommand _updateAfterDestinationTreeSearchEndedCommand;
        public ICommand UpdateAfterDestinationTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterDestinationTreeSearchEndedCommand == null)
                {
                    _updateAfterDestinationTreeSearchEndedCommand = new RelayCommand((param) =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart)
                        {
                            return;
                        }
                        OperationResultsCurrentState.UpdateAfterDestinationTreeSearchEnded();
                    });
                }
                return _updateAfterDestinationTreeSearchEndedCommand;
            }
        }
        #endregion Commands

        /// <summary>
        /// This overload runs when the view is activated. If nothing is selected, it deactivates
        /// instead. FluentPartChanging fires only when something was already displayed, so the
        /// first show after a clear skips it. The navigation type is always Selection, and the
        /// event carries whatever display type ShowResults left.
        /// </summary>
        private void FillValuesToShowBasedOnSelectedPart()
        {
            var selectedPart = PartsState.SelectedPart;
            if (selectedPart == null)
            {
                Active = false;
                return;
            }

            var previousResultDisplayType = ResultDisplayType;
            if (previousResultDisplayType != FluentExpressionResultDisplayType.Empty)
            {
                FireFluentPartChanging();
            }

            ClearAllConnection();
            SetBreadCrumbs();

            SetOperationResultViewModel(selectedPart);
            OperationResultsCurrentState.ShowResults();

            SetSelection(selectedPart);
            FireFluentPartChanged(new FluentPartChangedEventArgs(FluentResultNavigationType.Selection, ResultDisplayType, previousResultDisplayType));
        }

        /// <summary>
        /// The whole selection step is delegated to the current state, after the state has been
        /// replaced and has shown its results.
        /// </summary>
        private void SetSelection(FluentPart fluentPart)
        {
            OperationResultsCurrentState.SetSelection(fluentPart);
        }

        /// <summary>
        /// This overload runs on part changes while Active and always fires FluentPartChanging. The
        /// navigation type comes from the operation indexes: old 2 to new 3 is MoveNext, old 3 to
        /// new 2 is MovePrevious, and anything else is Selection.
        /// </summary>
        private void FillValuesToShowBasedOnSelectedPart(FluentPart oldValue, FluentPart newValue)
        {
            var selectedPart = PartsState.SelectedPart;
            if (selectedPart == null)
            {
                Active = false;
                return;
            }

            var previousResultDisplayType = ResultDisplayType;

            FireFluentPartChanging();

            ClearAllConnection();
            SetBreadCrumbs();

            var fluentResultNavigationType = FluentResultNavigationType.Selection;
            NavigationVisualizationInfo navigationVisualizationInfo = null;
            // The produced navigation info must come from the old state, before
            // SetOperationResultViewModel replaces it. It is captured only for MoveNext, so it is
            // null in every other case.
            if (IsNextStep(oldValue, selectedPart))
            {
                fluentResultNavigationType = FluentResultNavigationType.MoveNext;
                navigationVisualizationInfo = OperationResultsCurrentState.GetProducedNavigationInfo();
            }
            else if (IsPreviousStep(oldValue, selectedPart))
            {
                fluentResultNavigationType = FluentResultNavigationType.MovePrevious;
            }

            SetOperationResultViewModel(selectedPart);
            OperationResultsCurrentState.ShowResults();
            // The selection comes from the old part and the captured info, and it is applied to
            // the newly shown state.
            SetOperationResultsSelectedIndex(oldValue, selectedPart, navigationVisualizationInfo);
            FireFluentPartChanged(new FluentPartChangedEventArgs(fluentResultNavigationType, ResultDisplayType, previousResultDisplayType));
        }


        /// <summary>
        /// Each selected invocation part gets one breadcrumb, in order, and only parts equal to the
        /// last one are marked as current. For parts A, B, C, only C is current. An empty list
        /// gives no breadcrumbs.
        /// </summary>
        private void SetBreadCrumbs()
        {
            _breadcrumbsCollection.Clear();
            var lastPart = _fluentPartState.SelectedInvocationParts.LastOrDefault();
            _breadcrumbsCollection.AddRange(_fluentPartState.SelectedInvocationParts.Select(p =>
            {
                var isCurrentPart = lastPart != null && lastPart.Equals(p);
                return new FluentBreadcrumbViewModel(p, _fluentOrchestrator, _fluentPartCommand, isCurrentPart);
            }));
        }

        /// <summary>
        /// The analyzer is taken for the given part, not the state's selection. A missing
        /// representation counts as NoInput. The checks run in a fixed order: an empty analyzer
        /// gives NoResultsState even when a part is pinned. Then a pin at another index gives the
        /// multi-operation state. After that the representation type decides, and any unmatched
        /// type, NoInput included, falls back to NoResultsState.
        /// </summary>
        private void SetOperationResultViewModel(FluentPart selectedPart)
        {
            var graphAnalyzer = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(selectedPart);
            var operatorTypeRepresentation = graphAnalyzer.GetOperatorRepresentation(selectedPart.OperationIndex);
            var operatorExtensionRepresentation =
                operatorTypeRepresentation?.ResultsRepresentation ?? P_F_A.ExtensionRepresentationType.NoInput;
            if (graphAnalyzer.IsEmpty)
            {
                OperationResultsCurrentState = new NoResultsState(this);
                return;
            }

            // A pin on another operation takes precedence over the representation type, and it
            // passes both indexes to the state.
            if (IsMultiOperationsWithPinned())
            {
                OperationResultsCurrentState = new MultipleOperationsResultsState(this,
                        selectedPart.OperationIndex, _fluentPartState.PinnedPart.OperationIndex);
                return;
            }

            if (operatorExtensionRepresentation == P_F_A.ExtensionRepresentationType.ConsumedSourceOnly)
            {
                OperationResultsCurrentState = new ConsumedResultsState(this);
                return;
            }

            // These two representation types are shown by the same state.
            if (operatorExtensionRepresentation == P_F_A.ExtensionRepresentationType.ConsumedSourceHollow ||
                operatorExtensionRepresentation == P_F_A.ExtensionRepresentationType.ConsumedSourceProduceEmpty)
            {
                OperationResultsCurrentState = new ConsumedProducedResultsState(this);
                return;
            }

            if (operatorExtensionRepresentation == P_F_A.ExtensionRepresentationType.ConsumedSourceProducedWithOrder)
            {
                OperationResultsCurrentState = new ConsumedProducedWithOrderState(this);
                return;
            }

            if (operatorExtensionRepresentation == P_F_A.ExtensionRepresentationType.ConsumedProjectionProduced)
            {
                OperationResultsCurrentState = new ConsumedProjectionProducedResultState(this);
                return;
            }

            OperationResultsCurrentState = new NoResultsState(this);
        }

        /// <summary>
        /// A pinned part with the same operation index as the selection counts as no pin here, so
        /// the single-operation states are used.
        /// </summary>
        private bool IsMultiOperationsWithPinned()
        {
            return _fluentPartState.PinnedPart != null && _fluentPartState.PinnedPart.OperationIndex != SelectedPart.OperationIndex;
        }

        /// <summary>
        /// The method does nothing when either part is null. A move to the next step, or a
        /// reselection of the same part instance, selects by the new part's source index. A move to
        /// the previous step selects by its destination index, with null info because info is
        /// captured only for MoveNext.
        /// </summary>
        private void SetOperationResultsSelectedIndex(FluentPart oldValue, FluentPart selectedPart, NavigationVisualizationInfo navigationVisualizationInfo)
        {
            //Same operation index or new index is old index + 1 === next step
            if (oldValue == null || selectedPart == null)
            {
                return;
            }

            if (IsNextStep(oldValue, selectedPart) || ReferenceEquals(oldValue, selectedPart))
            {
                SetConsumedSelectionBasedOnPreviousProduced(navigationVisualizationInfo, selectedPart);
            }
            else if (IsPreviousStep(oldValue, selectedPart))
            {
                SetProducedSelectionBasedOnPreviousConsumed(navigationVisualizationInfo, selectedPart);
            }
        }

        /// <summary>
        /// The check compares operation indexes only: 4 followed by 5 is a next step, and 4
        /// followed by 6 is not.
        /// </summary>
        private bool IsNextStep(FluentPart oldValue, FluentPart selectedPart)
        {
            return oldValue.OperationIndex + 1 == selectedPart.OperationIndex;
        }
        private bool IsPreviousStep(FluentPart oldValue, FluentPart selectedPart)
        {
            return oldValue.OperationIndex - 1 == selectedPart.OperationIndex;
        }

        /// <summary>
        /// If the new part has no source index, the consumed selection is left unchanged.
        /// </summary>
        private void SetConsumedSelectionBasedOnPreviousProduced(NavigationVisualizationInfo consumeInfo, FluentPart newFluentPart)
        {
            if (newFluentPart.SourceIndex.HasValue)
            {
                OperationResultsCurrentState.SetConsumedSelection(newFluentPart.SourceIndex.Value, consumeInfo);
            }
        }

        /// <summary>
        /// If the new part has no destination index, the produced selection is left unchanged.
        /// </summary>
        private void SetProducedSelectionBasedOnPreviousConsumed(NavigationVisualizationInfo producedInfo, FluentPart newFluentPart)
        {
            if (newFluentPart.DestinationIndex.HasValue)
            {
                OperationResultsCurrentState.SetProducedSelection(newFluentPart.DestinationIndex.Value, producedInfo);
            }
        }

        /// <summary>
        /// Only the root's direct children are counted, not nested nodes. An empty child collection
        /// gives 0, while a missing tree, root or child collection gives null.
        /// </summary>
        private int? GetTreeItemsCount(WatchTree.Model.WatchTree watchTree)
        {
            if (watchTree?.Root == null || watchTree.Root.Children == null)
            {
                return null;
            }

            return watchTree.Root.Children.Count;
        }

        /// <summary>
        /// The flag is raised around the state's clear, so trees reset by that call skip the
        /// selection refresh in their setters. The flag is restored when the using block ends.
        /// </summary>
        private void ClearData()
        {
            using (_clearingDataFlag.ToggleIfDefault())
            {
                OperationResultsCurrentState?.ClearData();
            }
        }

        /// <summary>
        /// This resets the selected counts to null, empties the three connection collections in
        /// place and clears the warning. Total item counts are left untouched.
        /// </summary>
        private void ClearAllConnection()
        {
            SelectedSourceTreeItemsCount = null;
            SelectedProjectionTreeItemsCount = null;
            SelectedDestinationTreeItemsCount = null;
            SourceToProjectionConnections.Clear();
            ProjectionToDestinationConnections.Clear();
            SourceToDestinationConnections.Clear();
            WarningOnBottom = null;
        }

        /// <summary>
        /// EventArgs here is System.EventArgs, through the alias at the top of the file, and not
        /// any EventArgs type from the imported service namespaces.
        /// </summary>
        private void FireFluentPartChanging()
        {
            FluentPartChanging?.Invoke(this, EventArgs.Empty);
        }

        private void FireFluentPartChanged(FluentPartChangedEventArgs e)
        {
            FluentPartChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The method returns only the label; the number itself is shown by whatever binds to the
        /// count.
        /// </summary>
        private static string GetItemsString(int? numberOfItems)
        {
            if (numberOfItems == null)
            {
                return string.Empty;
            }

            return numberOfItems == 1 ?
                    "Item" :
                    "Items";
        }

    }
}

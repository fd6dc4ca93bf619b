/*
 * Backs a debugger data tip for one part of a fluent (LINQ-style) expression. It shows either the
 * items the part consumed or the items it produced in a watch tree, and it reports the user's node
 * picks to the fluent orchestrator. Initialize picks the first view. It uses the operator's
 * remembered choice in the shared data-tip state, or else the operator's stated preference.
 * TryFillWatchControlValues builds both value sets from the flow execution results. Node selection
 * is deferred until the view supplies WatchTreeViewModel. A shared boolean flag, checked and then
 * scoped around each handler, keeps one handler's updates from re-entering another.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Events;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using P_F_A;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    /// <summary>
    /// MEF NonShared policy gives every import its own instance. This matters because each instance
    /// holds per-part state and may be initialized only once.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class FluentPartDataTipViewModel : ObservableObject
    {
        /// <summary>
        /// Display name given to the third execution result when there are four results. It is
        /// shown next to the result in the destination tree.
        /// </summary>
        public const string ResultOrderColumnTitle = "ResultOrder";
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly IFlowExecutionService _flowExecutionService;
        private readonly FluentPartDataTipSharedState _fluentPartDataTipSharedState;
        private readonly OpenFluentExpressionResultsCommand _openFluentExpressionResultsCommand;
        private OpenFluentFlowPartContextData _openFluentFlowPartContextData;
        private bool _sourceTreeSelected;
        private bool _partHasDestination;
        private int? _sourceTreeItemsCount;
        private int? _destinationTreeItemsCount;
        /// <summary>
        /// Sentinel value set used wherever there is nothing to show. The command guards compare
        /// against this exact array by reference, because its length is 1 and a length check alone
        /// would not tell it apart from real data.
        /// </summary>
        protected readonly IDataValue[] EmptyDataValueForeWatchControl = new IDataValue[] { MissingDataValue.Instance };
        /// <summary>
        /// The value set currently bound to the watch control. It is either the source set or the
        /// destination set, depending on which tab is active.
        /// </summary>
        private IDataValue[] _watchControlValues;
        private IDataValue[] _valuesToShowInSourceWatchControl;
        private IDataValue[] _valuesToShowInDestinationWatchControl;
        private SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model.WatchTree _watchTreeViewModel;
        private FluentPart _fluentPartToDisplay;
        private bool _initialized;
        /// <summary>
        /// Token of the weak LocationChanged subscription. It is kept so that a later
        /// StartListenToPartChanges call can dispose the old subscription before adding a new one.
        /// </summary>
        private WeakEventHandler _listenToPartLocationChangedToken;
        /// <summary>
        /// Starts true. Handlers return early when it is false, and they run their body inside a
        /// ToggleIfDefault scope so their own property and selection changes are not handled again.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;

        /// <summary>
        /// Action to call when TreeViewModel is ready to be updated after setting valuesToShow
        /// </summary>
        private Action _setSelectionDifferedExecution = () => { };
        /// <summary>
        /// Backing fields for commands that are created lazily on first get and then reused.
        /// </summary>
        private ICommand _showConsumedCommand;
        private ICommand _showProducedCommand;
        private ICommand _nodeSelectedCommand;


        /// <summary>
        /// Only stores the imported services. A failure here is logged without showing UI and is
        /// not rethrown, so the instance still gets created.
        /// </summary>
        [ImportingConstructor]
        public FluentPartDataTipViewModel(IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState fluentPartState,
            IFlowExecutionService flowExecutionService,
            FluentPartDataTipSharedState fluentPartDataTipSharedState,
            OpenFluentExpressionResultsCommand openFluentExpressionResultsCommand)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _flowExecutionService = flowExecutionService;
                _fluentPartDataTipSharedState = fluentPartDataTipSharedState;
                _openFluentExpressionResultsCommand = openFluentExpressionResultsCommand;
            }
            catch (Exception e)
            {
                    global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Switching the bound values also changes which tab is active and which command may
        /// execute. The dependent properties and command properties are re-announced here so
        /// bindings re-read them; this happens only when the value really changed.
        /// </summary>
        public IDataValue[] WatchControlValues
        {
            get => _watchControlValues;
            set
            {
                if (Set(ref _watchControlValues, value, () => WatchControlValues))
                {
                    RaisePropertyChanged(() => SourceTreeSelected);
                    RaisePropertyChanged(() => SourceTreeItemsCount);
                    RaisePropertyChanged(() => DestinationTreeItemsCount);
                    RaisePropertyChanged(() => ShowConsumedCommand);
                    RaisePropertyChanged(() => ShowProducedCommand);
                    RaisePropertyChanged(()=>NodeSelectedCommand);
                }
            }
        }

        /// <summary>
        /// The view sets this once its tree exists. Running the stored deferred action right after
        /// the assignment applies any node selection that was requested while the tree was still
        /// null.
        /// </summary>
        public WatchTree.Model.WatchTree WatchTreeViewModel
        {
            get => _watchTreeViewModel;
            set
            {
                Set(ref _watchTreeViewModel, value, () => WatchTreeViewModel);
                _setSelectionDifferedExecution();
            }
        }

        /// <summary>
        /// Reads the part directly, so it needs Initialize to have run first.
        /// </summary>
        public string LINQOperatorName => _fluentPartToDisplay.OperationName;

        /// <summary>
        /// Null when the representation is unknown or unsupported, or when the source value has no
        /// member list.
        /// </summary>
        public int? SourceTreeItemsCount
        {
            get => _sourceTreeItemsCount;
            private set => Set(ref _sourceTreeItemsCount, value, () => SourceTreeItemsCount);
        }

        public int? DestinationTreeItemsCount
        {
            get => _destinationTreeItemsCount;
            private set => Set(ref _destinationTreeItemsCount, value, () => DestinationTreeItemsCount);
        }

        /// <summary>
        /// True when the consumed (source) items are shown, false when the produced (destination)
        /// items are shown.
        /// </summary>
        public bool SourceTreeSelected
        {
            get => _sourceTreeSelected;
            private set => Set(ref _sourceTreeSelected, value, () => SourceTreeSelected);
        }

        /// <summary>
        /// is this part has a destiantion which is not a single object but is also a iterable (list) on which this part is performed
        /// e.g. for the Aggregate LINQ operator or List.Add all methods or property setter
        /// which is shown in a second tab in the value collection.
        /// </summary>
        public bool PartHasDestination
        {
            get => _partHasDestination;
            private set => Set(ref _partHasDestination, value, () => PartHasDestination);
        }

        /// <summary>
        /// Context object built in Initialize from the part; it is null before that.
        /// </summary>
        public OpenFluentFlowPartContextData CommandContext => _openFluentFlowPartContextData;

        /// <summary>
        /// Switches to the consumed view and then pushes the matching indexes to the orchestrator.
        /// It is enabled only when the produced view is active, there are source values, and the
        /// destination set is not the empty sentinel; with a single execution result or cleared
        /// data, neither switch is enabled.
        /// </summary>
        public ICommand ShowConsumedCommand =>
            _showConsumedCommand ?? (_showConsumedCommand = new RelayCommand(param =>
            {
                if (!_listenToChanges)
                {
                    return;
                }
                using (_listenToChanges.ToggleIfDefault())
                {
                    ShowConsumedImplementationAsync();
                    UpdateOrchestratorBasedOnConsumedSelection();
                }
            }, (param) => !SourceTreeSelected &&
            _valuesToShowInSourceWatchControl!=null && 
            _valuesToShowInSourceWatchControl.Length>0 &&
            _valuesToShowInDestinationWatchControl != EmptyDataValueForeWatchControl));

        /// <summary>
        /// Mirror of ShowConsumedCommand. It is enabled only while the consumed view is active and
        /// real destination values exist.
        /// </summary>
        public ICommand ShowProducedCommand =>
            _showProducedCommand ?? (_showProducedCommand = new RelayCommand(param =>
            {
                if (!_listenToChanges)
                {
                    return;
                }
                using (_listenToChanges.ToggleIfDefault())
                {
                    ShowProducedImplementationAsync();
                    UpdateOrchestratorBasedOnProducedSelection();
                }
            }, (param) => SourceTreeSelected &&
            _valuesToShowInDestinationWatchControl != null && 
            _valuesToShowInDestinationWatchControl.Length > 0 &&
            _valuesToShowInDestinationWatchControl != EmptyDataValueForeWatchControl));

        /// <summary>
        /// Receives the node picked in the view. OnNodeSelected resolves it against whichever tab
        /// is currently active.
        /// </summary>
        public ICommand NodeSelectedCommand =>
            _nodeSelectedCommand ?? (_nodeSelectedCommand = new RelayCommand(param =>
            {
                if (!_listenToChanges)
                {
                    return;
                }
                using (_listenToChanges.ToggleIfDefault())
                {
                    OnNodeSelected(param);
                }
            }));


        private ICommand _openResultDialogCommand;
        /// <summary>
        /// Before running the results command, it makes this tip's part the orchestrator's selected
        /// part if it is not already the same instance. It can execute only when a part is shown,
        /// some part is selected, and the part state is active.
        /// </summary>
        public ICommand OpenResultDialogCommand => _openResultDialogCommand ?? (_openResultDialogCommand = new RelayCommand(param =>
        {
            if (!_listenToChanges)
            {
                return;
            }

            if (!ReferenceEquals(_fluentPartState.SelectedPart, _fluentPartToDisplay))
            {
                _fluentOrchestrator.UpdateSelectedPart(_fluentPartToDisplay);
            }
            _openFluentExpressionResultsCommand.Execute(param);
        }, param => _fluentPartToDisplay != null && _fluentPartState.SelectedPart != null && _fluentPartState.Active));


        /// <summary>
        /// Chooses and fills the first view for the given part. It may be called only once per
        /// instance: a second call throws ApplicationException, and a null part throws
        /// ArgumentNullException.
        /// </summary>
        public void Initialize(FluentPart part)
        {
            if (_initialized)
            {
                throw new ApplicationException("Can't initialize the view model more than one time");
            }

            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            // Runs inside the listening scope so that view updates caused here are not handled as
            // user picks.
            using (_listenToChanges.ToggleIfDefault())
            {
                // The finally block marks the instance initialized even on the early return or on
                // an exception, so a failed Initialize cannot be retried.
                try
                {
                    _fluentPartToDisplay = part;
                    _openFluentFlowPartContextData = new OpenFluentFlowPartContextData(_fluentPartToDisplay);
                    var opsGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
                    var operatorBehavior = opsGraphAnalyzer.Graph.GetOperatorBehavior(_fluentPartToDisplay.OperationIndex);
                    // With no operator behavior, the part and context data are set, but no values
                    // are loaded and no view is chosen.
                    if (operatorBehavior == null)
                    {
                        return;
                    }
                    // The first operation always opens on its consumed items, regardless of any
                    // remembered choice or preference.
                    if (part.OperationIndex == 0)
                    {
                        ShowConsumedImplementationAsync();
                    }
                    else
                    {

                        // The shared state remembers the last tab chosen for a part, but only if
                        // it is the same part instance. For example, if the user last chose the
                        // produced tab for this part and the operator prefers consumed items, the
                        // consumed tab is shown: a remembered false falls back to the operator
                        // preference, while a remembered true always wins.
                        if (_fluentPartDataTipSharedState.SelectedPart == part)
                        {
                            if (_fluentPartDataTipSharedState.SourceTreeSelected != null)
                            {
                                if ((bool) _fluentPartDataTipSharedState.SourceTreeSelected)
                                {
                                    ShowConsumedImplementationAsync();
                                }
                                else if (operatorBehavior.PreferDisplayConsumedItems)
                                {
                                    ShowConsumedImplementationAsync();
                                }
                                else
                                {
                                    ShowProducedImplementationAsync();
                                }
                            }
                            else if (operatorBehavior.PreferDisplayConsumedItems)
                            {
                                ShowConsumedImplementationAsync();
                            }
                            else
                            {
                                ShowProducedImplementationAsync();
                            }
                        }
                        else if (operatorBehavior.PreferDisplayConsumedItems)
                        {
                            ShowConsumedImplementationAsync();
                        }
                        else
                        {
                            ShowProducedImplementationAsync();
                        }
                    }
                }
                finally
                {
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Needs Initialize to have run first, since it subscribes on the displayed part. The
        /// previous token is disposed first, so repeated calls leave only one handler attached.
        /// </summary>
        public void StartListenToPartChanges()
        {
            _listenToPartLocationChangedToken?.Dispose();
            // The unsubscribe lambda gives the weak handler a way to detach itself from the part's
            // event.
            _listenToPartLocationChangedToken = this.CreateWeakHandler(OnPartToDisplayLocationChanged,
                h => _fluentPartToDisplay.LocationChanged -= h);
            _fluentPartToDisplay.LocationChanged += _listenToPartLocationChangedToken;
        }

        /// <summary>
        /// Marks the consumed tab as active before loading values. If loading fails, the flag stays
        /// set but WatchControlValues and the shared state keep their previous values.
        /// </summary>
        private void ShowConsumedImplementationAsync()
        {
            SourceTreeSelected = true;
            if (!TryFillWatchControlValues())
            {
                return;
            }

            WatchControlValues = _valuesToShowInSourceWatchControl;
            // The index is captured now, so a selection that is deferred later still uses the
            // part's SourceIndex as it was at this call.
            var newIndex = _fluentPartToDisplay.SourceIndex;
            _fluentPartDataTipSharedState.UpdateIsSourceTreeSelected(_fluentPartToDisplay, true);
            // If the tree is not built yet, the selection is stored and run from the
            // WatchTreeViewModel setter. The stored action checks the tree again and resets itself
            // to a no-op before selecting, so it selects at most once.
            if (ShouldDifferedSelection())
            {
                _setSelectionDifferedExecution = () =>
                {
                    if (ShouldDifferedSelection())
                    {
                        return;
                    }

                    _setSelectionDifferedExecution = () => { };
                    UpdateConsumedSelectedNode(newIndex);
                };
            }
            else
            {
                _setSelectionDifferedExecution = () => { };
                UpdateConsumedSelectedNode(newIndex);
            }
        }

        /// <summary>
        /// Same flow as the consumed view, but it uses the destination values and the part's
        /// DestinationIndex, and it records false in the shared state.
        /// </summary>
        private void ShowProducedImplementationAsync()
        {
            SourceTreeSelected = false;
            if (!TryFillWatchControlValues())
            {
                return;
            }

            WatchControlValues = _valuesToShowInDestinationWatchControl;
            var newIndex = _fluentPartToDisplay.DestinationIndex;
            _fluentPartDataTipSharedState.UpdateIsSourceTreeSelected(_fluentPartToDisplay, false);

            if (ShouldDifferedSelection())
            {
                _setSelectionDifferedExecution = () =>
                {
                    if (ShouldDifferedSelection())
                    {
                        return;
                    }

                    _setSelectionDifferedExecution = () => { };
                    UpdateProducedSelectionNode(newIndex);
                };
            }
            else
            {
                _setSelectionDifferedExecution = () => { };
                UpdateProducedSelectionNode(newIndex);
            }
        }

        private void UpdateConsumedSelectedNode(int? index)
        {
            SelectNode(WatchTreeViewModel, index);
        }

        /// <summary>
        /// Without a source index, the orchestrator receives no consumed node. Otherwise the graph
        /// analyzer turns the part's operation index and source index into a node identifier, and
        /// that identifier is sent together with both of the part's indexes.
        /// </summary>
        private void UpdateOrchestratorBasedOnConsumedSelection()
        {
            if (_fluentPartToDisplay.SourceIndex == null)
            {
                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay,
                    _fluentPartToDisplay?.SourceIndex, null, _fluentPartToDisplay?.DestinationIndex);
            }
            else
            {
                var opsGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
                var consumedNode =
                    opsGraphAnalyzer.GetConsumedNodeIdentifier(_fluentPartToDisplay.OperationIndex,
                        _fluentPartToDisplay.SourceIndex.Value);
                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay,
                    _fluentPartToDisplay?.SourceIndex, consumedNode, _fluentPartToDisplay?.DestinationIndex);
            }
        }

        private void UpdateProducedSelectionNode(int? newIndex)
        {
            SelectNode(WatchTreeViewModel, newIndex);
        }

        /// <summary>
        /// Produced counterpart: a missing destination index sends no node, otherwise the produced
        /// node for the destination index is sent.
        /// </summary>
        private void UpdateOrchestratorBasedOnProducedSelection()
        {
            if (_fluentPartToDisplay.DestinationIndex == null)
            {

                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay,
                    _fluentPartToDisplay?.SourceIndex, null, _fluentPartToDisplay?.DestinationIndex);
            }
            else
            {
                var opsGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
                var producedNode =
                    opsGraphAnalyzer.GetProducedNodeIdentifier(_fluentPartToDisplay.OperationIndex,
                        _fluentPartToDisplay.DestinationIndex.Value);
                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, _fluentPartToDisplay?.SourceIndex,
                    producedNode, _fluentPartToDisplay?.DestinationIndex);
            }
        }

        /// <summary>
        /// Splits the execution results into source-side and destination-side value sets, based on
        /// how the operator is represented. It returns false when the shape is not supported;
        /// callers then keep their current display.
        /// </summary>
        private bool TryFillWatchControlValues()
        {
            
            var operationBehavior = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperatorRepresentation(_fluentPartToDisplay.OperationIndex);
            var representationType = operationBehavior?.Representation ?? ExtensionRepresentationType.Unknown;

            // An unknown representation still counts as success. The caller then binds the empty
            // sentinel, so the tree shows a single missing value instead of stale data.
            if (representationType == ExtensionRepresentationType.Unknown)
            {
                ClearData();
                SourceTreeItemsCount = null;
                DestinationTreeItemsCount = null;
                PartHasDestination = false;
                return true;
            }


            if (representationType == ExtensionRepresentationType.SelectorAction ||
                representationType == ExtensionRepresentationType.DestinationAction ||
                representationType == ExtensionRepresentationType.Selector ||
                representationType == ExtensionRepresentationType.Contains)
            {

                // Expected result layouts are: 1 result means source only; 2 means source and
                // result; 3 means source, a per-item column and result; 4 adds a result-order
                // column before the result.
                var executionResults = GetPartExecutionResults();

                if (executionResults.Length == 1)
                {
                    var source = executionResults[0].ChangeDisplayName("Source");
                    _valuesToShowInSourceWatchControl = new IDataValue[] { source };
                    _valuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
                    SourceTreeItemsCount = source?.DataMembers?.Count;
                    DestinationTreeItemsCount = null;
                    PartHasDestination = false;
                }
                else if (executionResults.Length == 2)
                {
                    var source = executionResults[0].ChangeDisplayName("Source");
                    var destination = executionResults[1].ChangeDisplayName("Result");
                    _valuesToShowInSourceWatchControl = new IDataValue[] { source };
                    _valuesToShowInDestinationWatchControl = new IDataValue[] {destination };
                    SourceTreeItemsCount = source?.DataMembers?.Count;
                    DestinationTreeItemsCount = destination?.DataMembers?.Count;
                    PartHasDestination = true;
                }
                else if (executionResults.Length == 3)
                {
                    // The middle result goes next to the source so both columns appear in the
                    // source tree. It is marked with the value from GetSpecializedDataValue.
                    var source = executionResults[0].ChangeDisplayName("Source");
                    var predicate = executionResults[1].ChangeSpecializedDataValue(GetSpecializedDataValue(executionResults[1]));
                    var destination = executionResults[2].ChangeDisplayName("Result");
                    _valuesToShowInSourceWatchControl = new IDataValue[] { source, predicate };
                    _valuesToShowInDestinationWatchControl = new IDataValue[] {destination };
                    SourceTreeItemsCount = source?.DataMembers?.Count;
                    DestinationTreeItemsCount = destination?.DataMembers?.Count;
                    PartHasDestination = true;
                }
                else if (executionResults.Length == 4)
                {
                    var source = executionResults[0].ChangeDisplayName("Source");
                    var predicate = executionResults[1].ChangeSpecializedDataValue(GetSpecializedDataValue(executionResults[1]));
                    var resultOrder = executionResults[2].ChangeDisplayName(ResultOrderColumnTitle);
                    var result = executionResults[3].ChangeDisplayName("Result");
                    _valuesToShowInSourceWatchControl = new IDataValue[] { source, predicate };

                    // When the operator threw, the order column is left out and only the result is
                    // shown.
                    if (operationBehavior.ExceptionThrown)
                    {
                        _valuesToShowInDestinationWatchControl = new IDataValue[] { result };
                    }
                    else
                    {
                        _valuesToShowInDestinationWatchControl = new IDataValue[] { result, resultOrder };
                    }
                    SourceTreeItemsCount = source?.DataMembers?.Count;
                    DestinationTreeItemsCount = result?.DataMembers?.Count;
                    PartHasDestination = true;
                }
                else
                {
                    ClearData();
                    SourceTreeItemsCount = null;
                    DestinationTreeItemsCount = null;
                    PartHasDestination = false;
                    return false;
                }
            }
            else if (representationType == ExtensionRepresentationType.DestinationListAction)
            {
                var executionResults = GetPartExecutionResults();
                if (executionResults.Length == 3)
                {
                    var source = executionResults[0].ChangeDisplayName("Source");
                    var destination = executionResults[2].ChangeDisplayName("Result");
                    _valuesToShowInSourceWatchControl = new IDataValue[] { source };
                    _valuesToShowInDestinationWatchControl = new IDataValue[] { destination };
                    SourceTreeItemsCount = source?.DataMembers?.Count;
                    DestinationTreeItemsCount = destination?.DataMembers?.Count;
                    PartHasDestination = true;
                }
                else
                {
                    ClearData();
                    SourceTreeItemsCount = null;
                    DestinationTreeItemsCount = null;
                    PartHasDestination = false;
                    return false;
                }
            }
            else
            {
                ClearData();
                SourceTreeItemsCount = null;
                DestinationTreeItemsCount = null;
                PartHasDestination = false;
                return false;
            }
            return true;
        }

        private DebugValue[] GetPartExecutionResults()
        {
            return _flowExecutionService.GetPartExecutionResult(_fluentPartToDisplay);
        }

        /// <summary>
        /// Both sets point to the same sentinel array. This is what disables both switch commands.
        /// </summary>
        private void ClearData()
        {
            _valuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            _valuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        /// <summary>
        /// The picked node is read as a source index or a destination index, depending on the tab
        /// that is active now.
        /// </summary>
        private void OnNodeSelected(object node)
        {
            var nodeIndex = GetNodeIndex(node);
            if (SourceTreeSelected)
            {
                OnSourceNodeSelected(nodeIndex);
            }
            else
            {
                OnDestinationNodeSelected(nodeIndex);
            }

        }

        /// <summary>
        /// A null index, for example from a non-tree node, clears all three selection values in the
        /// orchestrator.
        /// </summary>
        private void OnSourceNodeSelected(int? consumedIndex)
        {
            if (consumedIndex == null)
            {
                 _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, null, null, null);
                return;
            }

            var opsGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
            var consumedNode = opsGraphAnalyzer.GetConsumedNodeIdentifier(_fluentPartToDisplay.OperationIndex,
                consumedIndex.Value);
          
            // When the first operation selects its own input, the same lambda index is sent as
            // both source and destination. In other cases the destination is the first item
            // produced from the consumed node.
            if (_fluentPartToDisplay.OperationIndex == 0 &&
                consumedNode.OperatorIndex == 0)
            {
                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, consumedNode?.IndexInOperatorLambda, consumedNode,
                                                          consumedNode?.IndexInOperatorLambda);
            }
            else
            {
                var firstDestination = opsGraphAnalyzer.GetOperationFirstDestinationIdentifier(consumedNode);
                _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, consumedNode?.IndexInOperatorLambda, consumedNode,
                                                          firstDestination?.IndexInOperatorLambda);
            }
        }

        /// <summary>
        /// The produced node is mapped back to the first source it came from. That source's lambda
        /// index is sent as the source index, and the produced node's own index as the destination
        /// index.
        /// </summary>
        private void OnDestinationNodeSelected(int? producedIndex)
        {
            if (producedIndex == null)
            {
                 _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, null, null, null);
                return;
            }

            var opsGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
            var producedNode = opsGraphAnalyzer.GetProducedNodeIdentifier(_fluentPartToDisplay.OperationIndex,
                producedIndex.Value);
            var fistProduced = opsGraphAnalyzer.GetOperationFirstSourceIdentifier(producedNode);

            _fluentOrchestrator.UpdateSelectedIndexes(_fluentPartToDisplay, fistProduced?.IndexInOperatorLambda, producedNode,
                                                      producedNode?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Returns the node's position under the tree root. It returns null when no part is shown
        /// or when the object is not an ExpressionTreeNode.
        /// </summary>
        protected int? GetNodeIndex(object node)
        {
            if (_fluentPartToDisplay==null)
            {
                return null;
            }

            if (!(node is ExpressionTreeNode fluentPartTreeNode))
            {
                return null;
            }

            return fluentPartTreeNode.IndexWithinRoot;
        }

        /// <summary>
        /// Gives the value type used to mark the per-item column placed next to the source. The
        /// first member's type is checked when members exist, and BooleanCollection is returned.
        /// </summary>
        protected static SpecializedDataValue GetSpecializedDataValue(IDataValue valueShownInColumn)
        {
            var elementType = valueShownInColumn.GetConcreteType().GetTypesOfItemsInIEnumerable();

            if (valueShownInColumn.HasDataMembers &&
                valueShownInColumn.DataMembers[0].GetConcreteType().Is(typeof(bool))
            )
            {
                return SpecializedDataValue.BooleanCollection;
            }
            return SpecializedDataValue.BooleanCollection;
        }


        /// <summary>
        /// Selects the root child at position index. For example, index 2 selects the third child,
        /// and an index past the end selects nothing. A null index clears the selection instead,
        /// and with no tree or root children nothing happens.
        /// </summary>
        private void SelectNode( SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model.WatchTree watchTree, int? index)
        {
            if (watchTree?.Root?.Children == null)
            {
                return;
            }

            if (index != null)
            {
                watchTree.Root.Children.Where((item, i) => (i == index.Value)).ForEach(
                    epxNode =>
                    {
                        epxNode.Select();
                    }
                );
            }
            else
            {
                watchTree.RaiseClearSelection();
            }
        }

        /// <summary>
        /// When the part's location changes, the node for the part's current index on the active
        /// tab is selected again. Nothing happens if the tree is not ready yet or while another
        /// handler holds the listening scope.
        /// </summary>
        private void OnPartToDisplayLocationChanged(object sender, EventArgs e)
        {
            if (!_listenToChanges)
            {
                return;
            }
            using (_listenToChanges.ToggleIfDefault())
            {
                if (WatchTreeViewModel == null)
                {
                    return;
                }
                if (SourceTreeSelected)
                {
                    SelectNode(WatchTreeViewModel, _fluentPartToDisplay?.SourceIndex);
                }
                else
                {
                    SelectNode(WatchTreeViewModel, _fluentPartToDisplay?.DestinationIndex);
                }
            }
        }

        /// <summary>
        /// Selection must wait while the view has not yet provided its tree.
        /// </summary>
        private bool ShouldDifferedSelection()
        {
            return WatchTreeViewModel == null;
        }
    }
}

/*
 * View model for one predicted expression inside a loop, or for an if, else or switch section
 * inside a loop, shown above the line with a data tip. The constructor resolves node ids through
 * the orchestrator, creates the commands and, for branches, schedules a fetch of the true and
 * false counts. InitializeScrubbing loads the watch values and subscribes to iteration changes.
 * Assigning WatchTreeViewModel selects the row for the parent loop's current iteration and applies
 * the true/false filter. Selecting a row parses its iteration number and hands it back to the
 * orchestrator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using global::DebuggerShared.Helpers;
using global::DebuggerShared.Services.ErrorNotification;
using global::DebuggerShared.Visualizer.StatementsVisualization.Model;
using global::DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using global::DebuggerShared.Hud.Implementation.Precognition;
using global::DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using global::DebuggerShared.Hud.Implementation.Common;
using global::DebuggerShared.Hud.DocumentControlAdorners;
using global::DebuggerShared.Hud;
using global::DebuggerShared.Hud.InterLine;
using global::DebuggerShared.Services;
using global::DebuggerShared.Visualizer;
using global::DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using global::DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Visualizer.Predict.PredictDataTip;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Events;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using global::DebuggerShared.Visualizer.Predict.PredictDataTip;
using global::DebuggerShared.Visualizer.Predict.PredictDataTip.Explanations;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Debugger.Probe.Predict;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Model
{
	public class PredictIteratableExpressionViewModel : ExpressionViewModel, IPredictPartDataTipViewModel
	{
		/// <summary>
		/// Set once InitializeScrubbing has completed, so later calls skip the prediction update
		/// and the subscription. It is separate from _isInitalized, which tracks the iteration
		/// indexes.
		/// </summary>
		private bool _initialized = false;

		/// <summary>
		/// Item1 is the current iteration and Item2 the total. Only InitalizeIndexs assigns it.
		/// </summary>
		private Tuple<int, int> _currentIterationAndTotalItteration;
		private readonly PredictOrchestrator _predictOrchestrator;
		/// <summary>
		/// Node id of the visualized statement, used for branch queries. NodeId is the id of the
		/// expression inside it.
		/// </summary>
		private readonly int _statmentNodeId;

		public int NodeId { get; }

		private bool _hasValues;
		private PredictLoopState _parentLoop;
		private bool _isInitalized;
		private bool _isDataTipOpen;
		private int _currentIterationOneBased;
		private int _totalIterationsOneBased;
		private WatchTree _watchTreeViewModel;
		private IDataValue[] _watchControlValues;
		private bool _isIfOrElseStatement;
		/// <summary>
		/// Null until GetTrueFalseCounts fills it. AllValuesNum and GetLoopPartValues treat null
		/// differently from zero.
		/// </summary>
		private int? _trueValuesNum;
		private int? _falseValuesNum;
		private readonly object _getTrueFalseCountsLock = new object();
		private BoolValuesDisplayEnum _boolValuesToggleButtonState;
		private ICommand _changeBoolToggleButtonCommand;

		public PredictIteratableExpressionViewModel(PredictLoopState parentLoop,
			PredictOrchestrator predictOrchestrator, IEnumerable<IStarsChangedObserver> starsChangedObservers, SyntaxNode expressionBeingVisualized,
			ExpressionWithValue expressionWithValue, bool isIfOrElseStatement) : base(starsChangedObservers, false)
		{
			ParentLoop = parentLoop;
			_predictOrchestrator = predictOrchestrator;
			PredictState = predictOrchestrator.PredictState;
			this.ExpressionWithValue = expressionWithValue;
			this.ExpressionBeingVisualized = expressionBeingVisualized;
            this.NodeId = _predictOrchestrator.GetNodeId(ExpressionWithValue.Expression);
            _statmentNodeId = _predictOrchestrator.GetNodeId(ExpressionBeingVisualized);

			if (_currentIterationAndTotalItteration != null)
			{
				IsInitalized = true;
				TotalIterationsOneBased = this._currentIterationAndTotalItteration.Item2;
				CurrentIterationOneBased = this._currentIterationAndTotalItteration.Item1;
			}

			InitalizeIndexsCommand = new RelayCommand(InitalizeIndexs);
			NodeSelectedCommand = new RelayCommand(OnNodeSelected);

			IsIfOrElseStatement = isIfOrElseStatement;
			if (IsIfOrElseStatement)
			{
				GetTrueFalseCountsWhenPredictionDone();
			}

			InitializeBoolValuesToggleInitialState();
		}


		/// <summary>
		/// Runs only in Visual Studio extension mode. The wait runs on the thread pool, and the
		/// continuation runs on the synchronization context captured here, so property
		/// notifications are raised there. FromCurrentSynchronizationContext throws if the
		/// constructor runs on a thread without a synchronization context.
		/// </summary>
		private void GetTrueFalseCountsWhenPredictionDone()
		{
			if (Consts.SolvaVexDebuggerMode == SolvaVexDebuggerMode.VisualStudioExtension)
			{
				Task.Run(() => _predictOrchestrator.WaitForPredictToFinish()).ContinueWith(t => GetTrueFalseCounts(),
					TaskScheduler.FromCurrentSynchronizationContext());
			}
		}


		/// <summary>
		/// Blocks the calling thread until prediction finishes, then fills the counts.
		/// </summary>
		public void GetTrueFalseValuesEvaluationSynchroniously()
		{
			_predictOrchestrator.WaitForPredictToFinish();
			GetTrueFalseCounts();
		}

		public ICommand InitalizeIndexsCommand { get; private set; }
		public ICommand NodeSelectedCommand { get; private set; }
		public IPredictState PredictState { get; }

		public SyntaxNode ExpressionBeingVisualized { get; private set; }

		public PredictLoopState ParentLoop
		{
			get => _parentLoop;
			private set => Set(ref _parentLoop, value);
		}

		public bool IsInitalized
		{
			get => _isInitalized;
			private set => Set(ref _isInitalized, value);
		}

		public bool IsDataTipOpen
		{
			get => _isDataTipOpen;
			set => Set(ref _isDataTipOpen, value);
		}

		public int CurrentIterationOneBased
		{
			get => _currentIterationOneBased;
			set => Set(ref _currentIterationOneBased, value);
		}

		public int TotalIterationsOneBased
		{
			get => _totalIterationsOneBased;
			set => Set(ref _totalIterationsOneBased, value);
		}

		public WatchTree WatchTreeViewModel
		{
			get => _watchTreeViewModel;
			set
			{
				Set(ref _watchTreeViewModel, value);
				UpdateWatchTreeView();
			}
		}

		public IDataValue[] WatchControlValues
		{
			get => _watchControlValues;
			set => Set(ref _watchControlValues, value);
		}

		public bool IsIfOrElseStatement
		{
			get => _isIfOrElseStatement;
			set
			{
				Set(ref _isIfOrElseStatement, value);
				RaisePropertyChanged(nameof(IsIfStatement));
			}
		}

		/// <summary>
		/// False for else clauses and switch sections even when IsIfOrElseStatement is true, which
		/// is why the IsIfOrElseStatement setter raises a notification for this property too.
		/// </summary>
		public bool IsIfStatement => IsIfOrElseStatement && ExpressionBeingVisualized is IfStatementSyntax;

		public int? TrueValuesNum
		{
			get => _trueValuesNum;
			set => Set(ref _trueValuesNum, value);
		}

		public int? FalseValuesNum
		{
			get => _falseValuesNum;
			set => Set(ref _falseValuesNum, value);
		}

		/// <summary>
		/// Example: 3 true and 2 false gives 5. If either count is still null, the result is 0.
		/// </summary>
		public int AllValuesNum
		{
			get
			{
				if (TrueValuesNum.HasValue && FalseValuesNum.HasValue)
				{
					return TrueValuesNum.Value + FalseValuesNum.Value;
				}

				return 0;
			}
		}

		/// <summary>
		/// The three ShowXIsChecked properties are computed from this state, so each change raises
		/// all three.
		/// </summary>
		private BoolValuesDisplayEnum BoolValuesToggleButtonState
		{
			get => _boolValuesToggleButtonState;
			set
			{
				Set(ref _boolValuesToggleButtonState, value);
				RaisePropertyChanged(nameof(ShowAllIsChecked));
				RaisePropertyChanged(nameof(ShowTrueIsChecked));
				RaisePropertyChanged(nameof(ShowFalseIsChecked));
			}
		}

		public bool ShowAllIsChecked => this._boolValuesToggleButtonState ==  BoolValuesDisplayEnum.All;
		public bool ShowTrueIsChecked => this._boolValuesToggleButtonState ==  BoolValuesDisplayEnum.Trues;
		public bool ShowFalseIsChecked => this._boolValuesToggleButtonState ==  BoolValuesDisplayEnum.Falses;

		/// <summary>
		/// Created lazily. The command parameter is cast to BoolValuesDisplayEnum. UpdateFilter
		/// dereferences WatchTreeViewModel.Root, so the tree must already be assigned.
		/// </summary>
		public ICommand ChangeBoolToggleButtonCommand
		{
			get
			{
				if (_changeBoolToggleButtonCommand == null)
				{
					_changeBoolToggleButtonCommand = new RelayCommand(state =>
					{
						BoolValuesToggleButtonState = (BoolValuesDisplayEnum) state;
						UpdateFilter();
					});
				}

				return _changeBoolToggleButtonCommand;
			}
		}

		/// <summary>
		/// The first call awaits UpdatePrediction(false), then loads the values. It subscribes to
		/// IterationChanged through CreateWeakHandler, passing a callback that removes the handler.
		/// Later calls return the cached _hasValues.
		/// </summary>
		public async Task<bool> InitializeScrubbing()
		{
			if (_initialized)
			{
				return this._hasValues;
			}

			await _predictOrchestrator.UpdatePrediction(false);
			this._hasValues = await FillWatchControlValues();

			_predictOrchestrator.PredictState.IterationChanged += this.CreateWeakHandler<PredictIteratableExpressionViewModel, LoopPartIterationChangedArgs>(PredictStateIterationChanged, h => _predictOrchestrator.PredictState.IterationChanged -= h);
			
			this._initialized = true;
			return this._hasValues;
		}

		/// <summary>
		/// Maps the parent loop's current iteration to this node's own iteration number and total,
		/// then marks the indexes as initialized.
		/// </summary>
		private void InitalizeIndexs(object param)
		{
			_currentIterationAndTotalItteration = _predictOrchestrator.MapLoopVariableIterationsToParentLoopIterations(NodeId,
				ParentLoop.PartId,
				_predictOrchestrator.GetParentLoopCurrentIteration(ParentLoop.PartId));
			TotalIterationsOneBased = this._currentIterationAndTotalItteration.Item2;
			CurrentIterationOneBased = this._currentIterationAndTotalItteration.Item1;
			IsInitalized = true;
		}

		/// <summary>
		/// The first check, made without the lock, avoids locking once both counts are known. The
		/// second check, made inside the lock, stops the background continuation and the
		/// synchronous caller from both querying. Item1 is the true count and Item2 the false
		/// count.
		/// </summary>
		private void GetTrueFalseCounts()
		{
			if (this.TrueValuesNum.HasValue && this.FalseValuesNum.HasValue)
			{
				return;
			}
			lock (_getTrueFalseCountsLock)
			{
				if (this.TrueValuesNum.HasValue && this.FalseValuesNum.HasValue)
				{
					return;
				}

				var counts = _predictOrchestrator.GetBranchTrueFalseCounts(ParentLoop, _statmentNodeId);
				TrueValuesNum = counts.Item1;
				FalseValuesNum = counts.Item2;
				RaisePropertyChanged(nameof(AllValuesNum));
			}
		}


		/// <summary>
		/// A null result means there is nothing to show, which InitializeScrubbing reports as
		/// false.
		/// </summary>
		private async Task<bool> FillWatchControlValues()
		{
			WatchControlValues = await GetLoopPartValues();
			return WatchControlValues != null;
		}

		/// <summary>
		/// Returns early for an empty tree. Node selection happens only while prediction is
		/// enabled, but the filter is always reapplied.
		/// </summary>
		private void UpdateWatchTreeView()
		{
			if (WatchTreeViewModel?.Root?.Children == null || WatchTreeViewModel.Root.Children.Count == 0)
				return;

			if (_predictOrchestrator.IsPredictEnabled)
				SelectNode();

			UpdateFilter();
		}

		/// <summary>
		/// Climbs to the ancestor directly under the root, which is the iteration row, and parses
		/// the iteration number from its display text. Every ancestor below the root must be an
		/// ExpressionTreeNode, or the cast throws. Nodes of any other type yield null.
		/// </summary>
		private int? GetNodeIndex(object node)
		{
			if (node is ExpressionTreeNode expressionNode)
			{
				while (!(expressionNode.Parent is RootTreeNode))
				{
					expressionNode = (ExpressionTreeNode) expressionNode.Parent;
				}

				return PredictOrchestrator.ParseIterationNumber(expressionNode.NodeDisplayText);
			}

			return null;
		}

		/// <summary>
		/// Selecting a nested value selects the iteration row that contains it. The telemetry
		/// action differs for branches and for loops.
		/// </summary>
		private void OnNodeSelected(object node)
		{
			int? num = this.GetNodeIndex(node);
			if (num.HasValue)
			{
				_predictOrchestrator.UpdateSelectedPart(ParentLoop);
				_predictOrchestrator.UpdateCurrentIterationForSelectedPart(num.Value, IsIfOrElseStatement ? TelemetryAction.SolvaVexHUDPredictBranchIterationSelected : TelemetryAction.SolvaVexHUDPredictLoopIterationSelect);
			}
		}

		/// <summary>
		/// The parent iteration is reduced by one before it is passed on. Example: iteration 3 is
		/// looked up as 2, and the returned value is the row position within this branch. A
		/// negative index leaves the selection unchanged. A null iteration clears the selection.
		/// </summary>
		private void SelectNode()
		{
			if (WatchTreeViewModel?.Root?.Children == null || !WatchTreeViewModel.Root.Children.Any())
				return;
			int? iterationToRefreshTo = _predictOrchestrator.GetParentLoopCurrentIteration(ParentLoop.PartId);
			if (iterationToRefreshTo != null)
			{
				var index = _predictOrchestrator.GetIterationIndexInBranch(iterationToRefreshTo.Value - 1, ParentLoop, _statmentNodeId);
				if (index >= 0)
				{
					WatchTreeViewModel.Root.Children[index].Select();
				}
			}
			else
			{
				WatchTreeViewModel.RaiseClearSelection();
			}
		}
		/// <summary>
		/// Children are matched to res.Booleans by position. Example: with Trues selected and
		/// Booleans [true, false, true], only rows 0 and 2 pass. With All selected, the ||
		/// short-circuits, so Booleans is never read.
		/// </summary>
		private void UpdateFilter()
		{
			WatchTreeViewModel.Root.MatchesCollectionFilter = false;
			
			var res = Hook.GetBranchTrueFalseValues(_statmentNodeId, ParentLoop.PathFromRootToCurrent);
			for (int i = 0; i < WatchTreeViewModel.Root.Children.Count; i++)
			{
				// only relevent to ifs with bool res!
				var watchTreeNode = WatchTreeViewModel.Root.Children[i];
				watchTreeNode.MatchesCollectionFilter =
					BoolValuesToggleButtonState ==  BoolValuesDisplayEnum.All ||
					(BoolValuesToggleButtonState == BoolValuesDisplayEnum.Trues && res.Booleans[i]) ||
					(BoolValuesToggleButtonState == BoolValuesDisplayEnum.Falses && !res.Booleans[i]);

			}

			WatchTreeViewModel.RaiseCollectionFilteringChanged();
		}

		/// <summary>
		/// Reads the member named "B", which is the display name GetLoopPartValues gives to the
		/// booleans column.
		/// </summary>
		private static bool? GetNodeBooleanValue(ExpressionTreeNode node)
		{
			return node["B"].BooleanValue;
		}

		/// <summary>
		/// A loop returns one column holding all values of NodeId. A branch returns a values column
		/// and a booleans column shown as boolean strings. Null is returned only when both counts
		/// are known to be 0. If the counts are still null, null == 0 is false, so the values are
		/// fetched anyway.
		/// </summary>
		public async Task<IDataValue[]> GetLoopPartValues()
		{
			if (!IsIfOrElseStatement)
			{
				var loopValues = await _predictOrchestrator.GetAllValuesOfNodeInLoop(ParentLoop, NodeId);
				return new IDataValue[] {loopValues};
			}

			if (TrueValuesNum == 0 && FalseValuesNum == 0)
			{
				return null;
			}

			var trueFalseList = await _predictOrchestrator.GetBranchTrueFalseValues(ParentLoop, _statmentNodeId);
			IDataValue valuesColumn = trueFalseList.GetMemberForComparison("Values");
			IDataValue booleansColumn = trueFalseList.GetMemberForComparison("Booleans")
				.ChangeSpecializedDataValue(SpecializedDataValue.BooleanString);
			return new IDataValue[] { valuesColumn, booleansColumn.ChangeDisplayName("B") };
		}

		/// <summary>
		/// Ignores events for other loop parts. The stored iteration number is not changed here;
		/// only a notification is raised, so bindings reread the value.
		/// </summary>
		private void PredictStateIterationChanged(object sender, LoopPartIterationChangedArgs e)
		{
			if (ParentLoop.PartId == e.Part.PartId)
			{
				ParentLoop = e.Part;
				RaisePropertyChanged(nameof(CurrentIterationOneBased));
			}
		}

		/// <summary>
		/// If statements start by showing all values, and else clauses and switch sections start by
		/// showing trues. Any other statement keeps the default enum value.
		/// </summary>
		private void InitializeBoolValuesToggleInitialState()
		{
			if (IsIfStatement)
			{
				this.BoolValuesToggleButtonState = BoolValuesDisplayEnum.All;
			}
			else if (ExpressionBeingVisualized is ElseClauseSyntax || ExpressionBeingVisualized is SwitchSectionSyntax)
			{
				this.BoolValuesToggleButtonState = BoolValuesDisplayEnum.Trues;
			}
		}
		public override bool ShouldShowWand => false;
		public override bool ShouldBeAboveLine => true;
		/// <summary>
		/// Branches always show the expander popup. Loops keep the base behaviour.
		/// </summary>
		public override ExpantionMode ExpantionMode => IsIfOrElseStatement ? ExpantionMode.ExpanderPopupAlwaysShown : base.ExpantionMode;

		protected override SolvaVexContext GetContext() => SolvaVexContext.Local;
		protected override string GetDisplayText(ExpressionWithValue ev) => ev.DisplayText();
		protected override string GetExpressionText(ExpressionWithValue ev) => ev.Expression.ToString();
		public override bool IsVisible => true;
		public override ExpressionViewModelType ViewModelType => ExpressionViewModelType.PredictLoop;
	}

}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// The view models of the statement values the HUD shows while the debugger is stopped: worked out (by
    /// <see cref="SimplifyStatementValuesController"/>) each time the debugger breaks or a feature asks for it, and
    /// dropped when the debugger runs or stops. Also keeps what the editor shows over the current statement.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CompleteExpressionViewModelRepository : IStartable
    {
        private readonly DebugController _debugController;
        private readonly SimplifyStatementValuesController _valuesController;
        private readonly ValuePrecognitionAnalyzer _valuePrecognitionAnalyzer;
        private List<CompleteExpressionViewModel> _viewModels = new List<CompleteExpressionViewModel>();

        [ImportingConstructor]
        public CompleteExpressionViewModelRepository(DebugController debugController, SimplifyStatementValuesController valuesController,
            ValuePrecognitionAnalyzer valuePrecognitionAnalyzer)
        {
            _debugController = debugController;
            _valuesController = valuesController;
            _valuePrecognitionAnalyzer = valuePrecognitionAnalyzer;
        }

        /// <summary>Raised after the view models were worked out again, or dropped.</summary>
        public event EventHandler ViewModelsUpdated;

        public StatementDisplayType CurrentDisplayType { get; private set; } = StatementDisplayType.Highlight;

        /// <summary>The view model of the statement the debugger is stopped at, or null.</summary>
        public CompleteExpressionViewModel ActiveVisualizationViewModel { get; private set; }

        public bool CanWaitForIdle => false;

        public void Start()
        {
            _debugController.BreakStateChanged += (s, e) => RequestUpdate();
            _debugController.EnterRunMode += (s, e) => Update(null);
            _debugController.EnterDesignMode += (s, e) => Update(null);
        }

        public IEnumerable<CompleteExpressionViewModel> GetVisibleViewModels()
        {
            return _viewModels.ToList();
        }

        /// <summary>
        /// The view model of the statement <paramref name="node"/> is: with <paramref name="searchContainingStatement"/>,
        /// also of the statement that holds <paramref name="node"/>. Null when none is shown.
        /// </summary>
        public CompleteExpressionViewModel GetCorrespondingViewModel(SyntaxNode node, bool searchContainingStatement)
        {
            return _viewModels.FirstOrDefault(vm => vm.ExpressionBeingVisualized == node)
                   ?? (searchContainingStatement
                       ? _viewModels.FirstOrDefault(vm => vm.ExpressionBeingVisualized.SyntaxTree == node.SyntaxTree
                                                          && vm.ExpressionBeingVisualized.FullSpan.Contains(node.Span))
                       : null);
        }

        /// <summary>Whether the values of a statement are shown now.</summary>
        public bool IsSimplifyOpen()
        {
            return ActiveVisualizationViewModel != null && !ActiveVisualizationViewModel.IsEmpty;
        }

        public void SwitchDisplayType(StatementDisplayType displayType)
        {
            if (CurrentDisplayType != displayType)
            {
                CurrentDisplayType = displayType;
                ViewModelsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Works out the values of the statement the debugger is stopped at again.</summary>
        public void RequestUpdate()
        {
            StatementVisualizationResult result = null;
            try
            {
                result = _valuesController.GetCurrentStatementValues(CancellationToken.None);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Statement values failed", e);
            }
            Update(result);
        }

        /// <summary>Shows the values of <paramref name="result"/> (none when it is null or failed).</summary>
        internal void Update(StatementVisualizationResult result)
        {
            ActiveVisualizationViewModel = result != null && result.Succeeded ? new CompleteExpressionViewModel(result, _valuePrecognitionAnalyzer) : null;
            _viewModels = ActiveVisualizationViewModel == null
                ? new List<CompleteExpressionViewModel>()
                : new List<CompleteExpressionViewModel> { ActiveVisualizationViewModel };
            ViewModelsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}

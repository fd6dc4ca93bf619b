/*
 * Backs the comparison picker. It keeps a candidate list and an ordered set of operand rows: the
 * first row is seeded with the comparison subject and the second starts empty. Add, remove and
 * compare commands change that set, and each is gated by its own predicate. Every row's
 * OperandChanged is forwarded to the shared orchestrator, which is also notified after adds and
 * removes. Comparing clears the orchestrator data and closes the picker through CloseAction, then
 * opens either a text diff for two strings or a modal watch window over all operand values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.DataValues.Debugged;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Commands.StatementCommands;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Fclp.Internals.Extensions;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using SolvaVex.Infrastructure.Common;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    public class ComparisonCandidateSelectorViewModel : ObservableObject
    {
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly ComparisonCandidate _comparisonSubject;
        private readonly ComparisonOrchestrator _comparisonOrchestrator;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;

        private ObservableCollection<ComparisonCandidate> _candidates;
        private readonly ObservableCollection<ComparisonOperandViewModel> _comparisonOperands;

        /// <summary>
        /// Candidates and the subject must be stored before InitOperands runs, because each new row
        /// reads Candidates and the subject's type symbol. The commands are created only after the
        /// two starting rows exist.
        /// </summary>
        public ComparisonCandidateSelectorViewModel(
            IExpressionEvaluator expressionEvaluator, 
            ComparisonCandidate comparisonSubject, 
            ComparisonOrchestrator comparisonOrchestrator, 
            IEnumerable<ComparisonCandidate> allCandidates,
            SavedSnapshotsManager savedSnapshotsManager)
        {
            _expressionEvaluator = expressionEvaluator;
            _comparisonSubject = comparisonSubject;
            _comparisonOrchestrator = comparisonOrchestrator;
            _savedSnapshotsManager = savedSnapshotsManager;
            _candidates = new ObservableCollection<ComparisonCandidate>(allCandidates);
            _comparisonOperands = new ObservableCollection<ComparisonOperandViewModel>();
            InitOperands(comparisonSubject);
            AddCommand = new RelayCommand(AddComparisonOperand, CanAdd);
            RemoveCommand = new RelayCommand(RemoveComparisonOperand, CanRemove);
            CompareCommand = new RelayCommand(CompareOperands, CanCompare);
            ClearDataCommand = new RelayCommand(o => _comparisonOrchestrator.ClearData());
            CloseCommand = new RelayCommand(o => ClearDataAndClose());
        }

        /// <summary>
        /// The view sets this when it receives this object as DataContext. ClearDataAndClose calls
        /// it, so the compare and close paths depend on that wiring.
        /// </summary>
        public Action CloseAction { get; set; }

        private bool CanCompare(object o)
        {
            // Enabled only when no row is flagged incompatible with the subject's type and no row
            // has a blank expression. An empty list yields true.
            return _comparisonOperands.None(
                op => op.IsNotComperableToSubjectType || op.Expression.IsNullOrWhiteSpace());
        }

        public RelayCommand ClearDataCommand { get; protected set; }

        public RelayCommand CloseCommand { get; protected set; }
        
        private const int maxComparisonOperands = 5;

        private void CompareOperands(object o)
        {
            // The text diff needs exactly two rows whose selected candidates are both
            // System.String. Any other count or type, such as three strings, goes to the watch
            // window below.
            if (_comparisonOperands.Count == 2)
            {
                if (_comparisonOperands.All(op => op.SelectedCandidate.TypeSymbol.SpecialType ==
                    SpecialType.System_String))
                {
                    ClearDataAndClose();
                    
                    CompareReporter.ShowDiffViewer(_comparisonOperands[0].SelectedCandidate.CandidateValue,_comparisonOperands[1].SelectedCandidate.CandidateValue, _comparisonOperands[0].Expression, _comparisonOperands[1].Expression);
                    return;
                }
            }

            // The watch window is built from the first row's expression and every row's candidate
            // value. The picker closes before the modal window is shown.
            var diffObjectView = new QuickWatchWindow(new QuickWatchViewModel(
                                                _comparisonOperands.First().Expression,
                                                new VsSDKExpressionEvaluator(),
                                                _comparisonOperands.Select(c=>c.SelectedCandidate.CandidateValue),
                                                true, true, true, false));
            ClearDataAndClose();

            diffObjectView.ShowModal();
        }

        private void ClearDataAndClose()
        {
            _comparisonOrchestrator.ClearData();
            CloseAction();
        }

        private bool CanAdd(object o)
        {
            // With five or more rows, a null argument is refused outright. Any argument is also
            // refused once no row has an empty expression.
            if (o == null && _comparisonOperands.Count >= maxComparisonOperands)
            {
                return false;
            }

            if (_comparisonOperands.None(op => op.Expression.IsEmpty()) &&
                _comparisonOperands.Count >= maxComparisonOperands)
            {
                return false;
            }

            // An argument that is not a candidate is allowed once the limit checks pass, and it
            // becomes an empty row. A candidate is refused if some row already holds its
            // expression.
            if (!(o is ComparisonCandidate newCandidate))
            {
                return true;
            }

            return _comparisonOperands.None(op => OperandAndValueAreIdentical(newCandidate, op));
        }

        private static bool OperandAndValueAreIdentical(ComparisonCandidate newCandidate, ComparisonOperandViewModel op)
        {
            // Matches when the row's expression exactly equals the candidate's internal name after
            // DebugCollectionProxyNameConverter shortens it.
            var newCandidateName = newCandidate.CandidateValue.InternalName;
            var expression = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(newCandidateName);

            return op.Expression.Equals(expression);
        }

        private void InitOperands(ComparisonCandidate comparisonSubject)
        {
            // A null argument binds to the ComparisonCandidate overload, so both calls skip the
            // orchestrator notification while the first two rows are created.
            AddComparisonOperand(comparisonSubject);
            AddComparisonOperand(null);
        }

        private bool CanRemove(object o)
        {
            // At least two rows must remain, and row 0, the subject, can never be removed. A row
            // not found in the list has index -1 and is refused as well.
            var op = (ComparisonOperandViewModel)o;
            return _comparisonOperands.Count > 2 && _comparisonOperands.IndexOf(op) > 0;
        }

        private void AddComparisonOperand(object o)
        {
            // Any argument that is not a ComparisonCandidate yields an empty row. The orchestrator
            // is told after the row is added.
            AddComparisonOperand(o as ComparisonCandidate);
            _comparisonOrchestrator.UpdateOperandsChanged();
        }

        public void AddComparisonOperand(ComparisonCandidate o)
        {
            // False only for the very first row, which InitOperands fills with the subject.
            var hasOperands = !ComparisonOperands.IsEmpty();

            // Each new row receives the non-null candidates already chosen in earlier rows, the
            // full candidate list and the subject's type symbol.
            var operandViewModel = new ComparisonOperandViewModel(_expressionEvaluator,
                ComparisonOperands.Select(op => op.SelectedCandidate).WhereNotNull(),
                Candidates, _comparisonSubject.TypeSymbol,
                _comparisonOrchestrator,
                _savedSnapshotsManager, null, hasOperands);

            if (o != null)
            {
                operandViewModel.SelectedCandidate = o;
            }

            ComparisonOperands.Add(operandViewModel);
            // Any OperandChanged raised by the SelectedCandidate assignment above happens before
            // this subscription, so the orchestrator does not see it.
            operandViewModel.OperandChanged += _comparisonOrchestrator.OnOperandChanged;
            RaisePropertyChanged(nameof(ComparisonOperands));
        }

        private void RemoveComparisonOperand(object o)
        {
            var operandToRemove = (ComparisonOperandViewModel)o;

            ComparisonOperands.RemoveWhere(op => op.Equals(operandToRemove));
            RaisePropertyChanged(nameof(ComparisonOperands));
            OperandChanged.Raise(this);
            _comparisonOrchestrator.UpdateOperandsChanged();
        }

#region Public properties and fields

        /// <summary>
        /// The empty delegate lets the event be raised without a null check.
        /// </summary>
        public event EventHandler OperandChanged = delegate { };
        public ICommand AddCommand { get; set; }
        public ICommand CompareCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ObservableCollection<ComparisonCandidate> Candidates
        {
            get => _candidates;
            set
            {
                _candidates = value;
                RaisePropertyChanged(nameof(Candidates));
            }
        }

        public ObservableCollection<ComparisonOperandViewModel> ComparisonOperands => _comparisonOperands;

        #endregion Public properties and fields
    }
}

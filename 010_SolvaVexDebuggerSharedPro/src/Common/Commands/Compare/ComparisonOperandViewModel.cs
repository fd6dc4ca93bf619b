/*
 * View model for one operand of a comparison. Setting Expression goes through ChangeOperand, which
 * chooses one of three candidates: an empty missing-value candidate, a saved value found by name,
 * or the result of evaluating the text. It then refreshes the error state and raises
 * OperandChanged. SelectedCandidate and Expression set each other, and the inequality checks in
 * both setters end that exchange. Candidates builds combo-box choices, hiding names listed in
 * CandidatesToExclude.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using System.Linq;
using System.Collections.ObjectModel;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using DebuggerShared.Commands.Compare;
using System.IO;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using Fclp.Internals.Extensions;


namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    public class ComparisonOperandViewModel : ObservableObject
    {
        private ComparisonCandidate _selectedCandidate;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IEnumerable<ComparisonCandidate> _allCandidates;
        public IEnumerable<ComparisonCandidate> CandidatesToExclude { get; set; }
        private readonly ITypeSymbol _subjecTypeSymbol;
        private readonly ComparisonOrchestrator _comparisonOrchestrator;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;
        private string _expression;
        public event EventHandler OperandChanged = (a, b) => { };
        private const string nullErrorMessage = "This value is null and cannot be used in a comparison.";
        private bool _isNotSubject;
        private bool _isNotComperableToSubjectType;
        private string _errorMessage;
        private string _previewLable;
        public ComparisonOperandViewModel(IExpressionEvaluator expressionEvaluator,
            IEnumerable<ComparisonCandidate> candidatesToExclude, IEnumerable<ComparisonCandidate> allCandidates,
            ITypeSymbol subjecTypeSymbol, ComparisonOrchestrator comparisonOrchestrator,
            SavedSnapshotsManager savedSnapshotsManager, ComparisonCandidate selectedCandidate = null, bool isNotSubject = true)
        {
            IsNotSubject = isNotSubject;
            _allCandidates = allCandidates;
            SaveCommand = new RelayCommand(Save, CanSave);
            _subjecTypeSymbol = subjecTypeSymbol;
            _comparisonOrchestrator = comparisonOrchestrator;
            _savedSnapshotsManager = savedSnapshotsManager;
            _expressionEvaluator = expressionEvaluator;
            CandidatesToExclude = candidatesToExclude;
            // The candidate is assigned first and its setter may already write Expression. With a
            // null candidate, Expression goes from null to string.Empty, so ChangeOperand installs
            // a MissingDataValue candidate.
            SelectedCandidate = selectedCandidate;
            Expression = SelectedCandidate != null ? DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(SelectedCandidate.CandidateValue.InternalName) : string.Empty;
        }

        private bool CanSave(object o)
        {
            // Disabled when a saved value with the same name already exists or the value is not a
            // DebugValue. Expects SelectedCandidate to be set.
            return !BugAidSettings.Default.SavedValues.Any(sv => sv.Name == SelectedCandidate.Name) && SelectedCandidate.CandidateValue is DebugValue;
        }

        public void UpdateOperand()
        {
            // Candidates is rebuilt on every get, so this notification makes bindings fetch a
            // fresh list, for example after CandidatesToExclude changes.
            RaisePropertyChanged("Candidates");
        }

        private void Save(object o)
        {
            // The cast relies on CanSave having checked that the value is a DebugValue.
            _savedSnapshotsManager.ShowSaveValueWindow((DebugValue)SelectedCandidate.CandidateValue, _comparisonOrchestrator);
        }

        public ComparisonCandidate SelectedCandidate
        {
            get
            {
                return _selectedCandidate;
            }

            set
            {
                _selectedCandidate = value;


                // The raw InternalName is compared here, but the shortened name is stored. The
                // Expression setter's own equality check then stops the update if the text is
                // unchanged.
                if (value != null && value.CandidateValue.InternalName != Expression)
                {
                    Expression = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(value.CandidateValue.InternalName);
                }

                RaisePropertyChanged("SelectedCandidate");
            }
        }

        public string PreviewLable
        {
            get
            {
                return _previewLable;
            }

            set
            {
                _previewLable = value;
                RaisePropertyChanged("PreviewLable");
            }
        }

        public ObservableCollection<CodeEditorComboBoxItemViewModel> Candidates
        {
            get
            {
                // A candidate is kept if it matches the current Expression or no excluded name
                // matches it. With excluded "a" and "b" and Expression "a", "a" stays and "b" is
                // dropped.
                var candidates =
                    _allCandidates
                        .Where(c => c.Name.Equals(Expression) || CandidatesToExclude.None(cte => cte.Name.Equals(c.Name)))
                        .Select(cc => new ComparisonCandidateComboBoxItemViewModel(_savedSnapshotsManager)
                        { Name = cc.Name, ComparisonCandidateType = cc.ComparisonCandidateType }).ToList();
                // Second pass: an excluded "this.count" also removes an expression candidate named
                // "count". This pass does not spare the current expression.
                foreach (var comparisonCandidate in CandidatesToExclude)
                {
                    RemoveFields(candidates, comparisonCandidate.Name);
                }
                // A new collection is returned on each read.
                return new ObservableCollection<CodeEditorComboBoxItemViewModel>(candidates);
            }
        }

        private void RemoveFields(List<ComparisonCandidateComboBoxItemViewModel> candidates, string expressions)
        {
            if (expressions.StartsWith("this."))
            {
                candidates.RemoveWhere(c => c.ComparisonCandidateType == ComparisonCandidateType.Expression && expressions == "this." + c.Name);
            }
        }

        public bool IsNotSubject
        {
            get
            {
                return _isNotSubject;
            }

            set
            {
                _isNotSubject = value;
                RaisePropertyChanged("IsNotSubject");
            }
        }

        public string Expression
        {
            get
            {
                return _expression;
            }

            set
            {
                // The error is cleared on every assignment, even when the value is unchanged and
                // ChangeOperand does not run.
                ErrorMessage = string.Empty;
                if (_expression != value)
                {
                    ChangeOperand(value);
                }
            }
        }

        private void ChangeOperand(string newExpression)
        {
            // Stored before branching so the SelectedCandidate setter and the comparison below see
            // the new text.
            _expression = newExpression;
            if (string.IsNullOrEmpty(newExpression))
            {
                // Null or empty text gets a nameless missing-value candidate. The early return
                // skips OperandChanged and the notifications at the end.
                var missingDataValue = MissingDataValue.Instance;
                SelectedCandidate = new ComparisonCandidate(ComparisonCandidateType.Expression, "", missingDataValue.GetConcreteType(), new Lazy<IDataValue>(() => missingDataValue));
                return;
            }
            else if (_allCandidates.FirstOrDefault(c => c.Name.Equals(newExpression) && c.ComparisonCandidateType == ComparisonCandidateType.SavedValue) is var candidate && candidate != null)
            {
                try
                {
                    SelectedCandidate = candidate;
                    IsNotComperableToSubjectType = false;
                }
                catch (FileNotFoundException)
                {
                    // If the setter throws while reading the saved value, the backing field is
                    // written directly with an InvalidDataValue. This bypasses the setter, so
                    // Expression is not rewritten and UpdateError reports the deleted-value
                    // message.
                    _selectedCandidate = new ComparisonCandidate(ComparisonCandidateType.SavedValue, candidate.Name, null, new Lazy<IDataValue>(() => new InvalidDataValue(SelectedCandidate.Name, "This saved value has been deleted and no longer exist", "SelectedCandidate.Name")));
                    UpdateError();
                }
            }
            else
            {
                // When a candidate is picked from the list, its setter has already set this
                // expression, so the shortened names match and the evaluator is skipped.
                var currentExpression = SelectedCandidate != null ? DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(SelectedCandidate.CandidateValue.InternalName) : string.Empty;

                if (SelectedCandidate == null || !currentExpression.Equals(_expression))
                {
                    // Evaluation happens here, not lazily; the Lazy only wraps the computed
                    // result.
                    var resoult = _expressionEvaluator.EvaluateExpression(_expression);
                    SelectedCandidate = new ComparisonCandidate(ComparisonCandidateType.Expression, _expression, resoult.GetConcreteType(), new Lazy<IDataValue>(() => resoult));
                }

                // Empty text returned earlier, so this catches whitespace-only text such as "  ",
                // which clears the flag without checking types.
                if (Expression.IsNullOrWhiteSpace())
                {
                    IsNotComperableToSubjectType = false;
                }
                else
                {
                    UpdateError();
                }
            }
            // Reached by every branch except the empty-text one.
            OperandChanged(this, null);
            RaisePropertyChanged(nameof(Expression));
            RaisePropertyChanged("ShouldShowToolTip");
        }

        public void UpdateError()
        {
            // The checks run in order: invalid value, then null, then type compatibility. Invalid
            // and null messages therefore win over the type-mismatch message.
            if (SelectedCandidate.CandidateValue is InvalidDataValue)
            {
                IsNotComperableToSubjectType = true;
                ErrorMessage = SelectedCandidate.CandidateValue.ToString();
                return;
            }
            if (SelectedCandidate.CandidateValue.IsNull)
            {
                IsNotComperableToSubjectType = true;
                ErrorMessage = nullErrorMessage;
                return;
            }
            // Comparable types leave ErrorMessage null, while the Expression setter resets it to
            // string.Empty.
            IsNotComperableToSubjectType = !ComparisonCandidateFinder.AreTypesComparable(_subjecTypeSymbol, SelectedCandidate.TypeSymbol);
            ErrorMessage = IsNotComperableToSubjectType ? GenerateErrorMessageForNotComperableTypes() : null;
        }

        public bool ShouldShowToolTip
        {
            get
            {
                return !_expression.IsEmpty();
            }
        }

        private readonly string _firstErrorText = "Cannot compare a ";
        private readonly string _secondErrorText = " to a ";
        private readonly string _thirdErrorText = " because they do not derive from the same base class.";
        private string GenerateErrorMessageForNotComperableTypes()
        {
            // For a subject type Person and a candidate type Order this reads "Cannot compare a
            // Person to a Order because they do not derive from the same base class."
            return _firstErrorText + _subjecTypeSymbol.Name + _secondErrorText + SelectedCandidate.TypeSymbol.Name + _thirdErrorText;
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public bool IsNotComperableToSubjectType
        {
            get
            {
                return _isNotComperableToSubjectType;
            }

            set
            {
                _isNotComperableToSubjectType = value;
                RaisePropertyChanged("IsNotComperableToSubjectType");
            }
        }

        public ICommand SaveCommand { get; set; }
    }

}

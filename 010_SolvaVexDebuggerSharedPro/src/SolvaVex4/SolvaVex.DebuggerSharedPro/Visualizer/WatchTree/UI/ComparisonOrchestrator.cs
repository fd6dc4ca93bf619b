/*
 * Coordinates the comparison window, where a subject value is compared with candidates such as
 * expressions and saved snapshots. ShowComparisonWindow gathers the candidates, builds the
 * selector view model and view, stores the subject as LeftSide and opens the window. Later,
 * operand edits, snapshot saves and deletions, and theme changes come back here and are passed to
 * every operand view model. ComparisonViewModelUpdated fires when the view model is replaced or
 * the operands or their labels change. The window closes when the debugger enters break or design
 * mode or when the code view is closed, and ClearData drops the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Infrastructure;
using JetBrains.Annotations;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.ExtensionMethods;
using SafeDebuggerShared.Services.ErrorHandling;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.Infrastructure.Common.UI;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.BugAidSettings;
using SafeDebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Extension_Methods.IVsTextViewEx;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    /// <summary>
    /// A single shared MEF instance, so every importer sees the same window state; InheritedExport
    /// also exports derived classes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), InheritedExport()]
    public class ComparisonOrchestrator : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with an empty handler, so the event is never null even with no subscribers.
        /// </summary>
        public event EventHandler ComparisonViewModelUpdated = (o, eventArgs) => { };

        private const string RestOfOperandsPeviewText = "And with:";
        private const string FirstNonSubjectOperandPreviewText = "With:";

        private readonly ComparisonCandidateFinder _comparisonCandidateFinder;
        private readonly DebugController _debugController;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;
        private IDataValue _leftSide;

        private ComparisonCandidateSelectorViewModel _comparisonWindowViewModel;

        [ImportingConstructor]
        public ComparisonOrchestrator(ComparisonCandidateFinder comparisonCandidateFinder, DebugController debugController, SavedSnapshotsManager savedSnapshotsManager, IThemingManager themingManager)
        {
            // A failure while wiring events is logged without showing the error UI, so the MEF
            // part is still created, possibly with some handlers missing.
            try
            {
                _comparisonCandidateFinder = comparisonCandidateFinder;
                _debugController = debugController;
                _savedSnapshotsManager = savedSnapshotsManager;
                _savedSnapshotsManager.ValueSaved +=SavedSnapshotsManagerOnValueSaved;
                _savedSnapshotsManager.ValueDeleted +=SavedSnapshotsManagerOnValueDeleted;
                VisualStudioEvents.DebuggerEnterDesignMode += delegate
                {
                    CloseComparisonWindow();
                };
                VisualStudioEvents.DebuggerEnterBreakMode += delegate
                {
                    CloseComparisonWindow();
                };
                
                themingManager.ThemeChanged += delegate
                {
                    // Each operand refreshes its error text; with no window, ComparisonOperands
                    // yields an empty collection and nothing happens.
                    ComparisonOperands.ForEach(cop => { cop.UpdateError(); });
                };
                
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void SavedSnapshotsManagerOnValueDeleted(object sender, ValueDeletedEventArgs valueDeletedEventArgs)
        {
            // Removes the candidates named after the deleted snapshot, clears only the first
            // operand whose expression equals that name, and then makes every operand re-read its
            // value.
            _comparisonWindowViewModel?.Candidates.RemoveWhere(c => c.Name == valueDeletedEventArgs.Name);

            ComparisonOperandViewModel operand = ComparisonOperands.FirstOrDefault(o => o.Expression == valueDeletedEventArgs.Name);
            if (operand != null)
            {
                operand.Expression = string.Empty;
            }

            ComparisonOperands.ForEach(cop => { cop.UpdateOperand(); });
        }

        private void SavedSnapshotsManagerOnValueSaved(object sender, ValueSavedEventArgs valueSavedEventArgs)
        {
            // A saved snapshot becomes a candidate only while a window view model exists; the
            // operands refresh either way.
            _comparisonWindowViewModel?.Candidates.Add(valueSavedEventArgs.Value);
            ComparisonOperands.ForEach(cop => { cop.UpdateOperand(); });

        }

        private void CloseComparisonWindow()
        {
            // Removes the Closed handler added by ShowComparisonWindow from the code view that is
            // active now, if there is one.
            _comparisonWindowViewModel?.CloseAction();

            IVsTextView activeCodeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            if (activeCodeView != null)
            {
                activeCodeView.GetTextViewHost().TextView.Closed -= TextViewOnClosed;
            }
        }

        private void TextViewOnClosed(object sender, EventArgs eventArgs)
        {
            CloseComparisonWindow();
        }

        public IDataValue LeftSide
        {
            get { return _leftSide; }
            set
            {
                // Setting the same value raises nothing; a new value also notifies
                // ComparisonSubjectName, which is derived from LeftSide.
                if (Equals(_leftSide, value))
                {
                    return;
                }
                _leftSide = value;
                OnPropertyChanged(nameof(LeftSide));
                OnPropertyChanged(nameof(ComparisonSubjectName));
            }
        }

        public ComparisonCandidateSelectorViewModel ComparisonWindowViewModel
        {
            // Write-only; each assignment, including null, raises ComparisonViewModelUpdated.
            set
            {
                _comparisonWindowViewModel = value;
                ComparisonViewModelUpdated.Raise(this);
            }
        }

        public void AddComparisonOperand(ComparisonCandidate candidate)
        {
            // Reuses the first operand with an empty expression before adding one. For example,
            // with operands "x", "", "y" the candidate goes into the second slot and no operand is
            // added. This requires a window view model.
            var operand = _comparisonWindowViewModel.ComparisonOperands.FirstOrDefault(o => o.Expression.IsEmpty());
            if (operand != null)
            {
                operand.SelectedCandidate = candidate;
            }
            else
            {
                _comparisonWindowViewModel.AddComparisonOperand(candidate);
                // Only the append path raises the event here; UpdateOperandsChanged below raises
                // it again on both paths.
                ComparisonViewModelUpdated.Raise(this);
            }
            UpdateOperandsChanged();
        }

        public bool CanAddComparisonOperand(ComparisonCandidate candidate)
        {
            return _comparisonWindowViewModel.AddCommand.CanExecute(candidate);
        }

        public IEnumerable<ComparisonCandidate> AllComparisonCandidates
        {
            get
            {
                if (_comparisonWindowViewModel != null)
                {
                    return _comparisonWindowViewModel.Candidates;
                }

                return Enumerable.Empty<ComparisonCandidate>();
            }
        }
        public ObservableCollection<ComparisonOperandViewModel> ComparisonOperands
        {
            get
            {
                if (_comparisonWindowViewModel != null)
                {
                    return _comparisonWindowViewModel.ComparisonOperands;
                }
                // The fallback is a new empty collection on every call, so items added to it are
                // not kept.
                return new ObservableCollection<ComparisonOperandViewModel>();
            }
        }

        public void OnOperandChanged(object sender, EventArgs e)
        {
            UpdateOperandsChanged();
        }

        public void UpdateOperandsChanged()
        {
            // Labels depend on position and are set before the operands update and before the
            // event is raised. For example, four operands get "Compare:", "With:", "And with:",
            // "And with:".
            ComparisonOperands.ForEach(o => o.PreviewLable = GenerateOperandReview(o));
            ComparisonOperands.ForEach(o => o.UpdateOperand());
            ComparisonViewModelUpdated.Raise(this);
        }

        private string GenerateOperandReview(ComparisonOperandViewModel operand)
        {
            // IndexOf returns -1 for an operand not in the list, which falls to the default label.
            var operandIndex = ComparisonOperands.IndexOf(operand);
            switch (operandIndex)
            {
                case 0:
                {
                    return "Compare:";
                }
                case 1:
                {
                    return FirstNonSubjectOperandPreviewText;
                }
                default:
                {
                    return RestOfOperandsPeviewText;
                }
            }
        }

        public string ComparisonSubjectName => LeftSide != null ? LeftSide.DisplayName : "";

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void ClearData()
        {
            // The setters raise the LeftSide, ComparisonSubjectName and ComparisonViewModelUpdated
            // notifications; InvalidateRequerySuggested then makes WPF check CanExecute on its
            // commands again.
            LeftSide = null;
            ComparisonWindowViewModel = null;
            ComparisonWindowView = null;
            CommandManager.InvalidateRequerySuggested();
        }


        public void ShowComparisonWindow(IDataValue subject, ComparisonCandidate firstOperand)
        {
            var subjectType = subject.GetConcreteType();
            // Old snapshots are pruned against the current parse data and the subject's concrete
            // type before candidates are gathered.
            _savedSnapshotsManager.ClearOldSnapshots(_debugController.GetUpdatedParseData(), subjectType);

            var allComparisonCandidates = _comparisonCandidateFinder.GetCandidates(_debugController.GetUpdatedParseData(), subjectType, Enumerable.Empty<string>());
            // The subject is wrapped as an Expression candidate whose Lazy value returns the
            // subject object that was passed in.
            var subjectAsCandidate = new ComparisonCandidate(ComparisonCandidateType.Expression, subject.DisplayName, subject.GetConcreteType(),new Lazy<IDataValue>(()=>subject));
            var viewModel = new ComparisonCandidateSelectorViewModel(new VsSDKExpressionEvaluator(), subjectAsCandidate, this, allComparisonCandidates, _savedSnapshotsManager);

            ComparisonWindowViewModel = viewModel;
            ComparisonWindowView = new ComparisonCandidateSelectorView()
            {
                DataContext = viewModel,
            };

            LeftSide = subject;
            if (firstOperand != null)
            {
                // Index 1 is the slot labelled "With:"; the new view model must already hold at
                // least two operands, or this indexer throws.
                viewModel.ComparisonOperands[1].SelectedCandidate = firstOperand;
            }

            ComparisonWindowView.Show();
            UpdateOperandsChanged();

            // Close the context menu when the text view is closed to avoid having the window in the wrong location when the user opens the context menu again
            VisualStudioServices.VsTextManager.GetActiveCodeView().GetTextViewHost().TextView.Closed += TextViewOnClosed;
        }

        /// <summary>
        /// Set by ShowComparisonWindow and cleared by ClearData; CloseComparisonWindow leaves it as
        /// it is.
        /// </summary>
        public ComparisonCandidateSelectorView ComparisonWindowView { get; set; }
    }
}

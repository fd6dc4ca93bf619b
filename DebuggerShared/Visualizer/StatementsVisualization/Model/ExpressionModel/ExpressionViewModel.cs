using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    /// <summary>
    /// The view model of a value shown over a part of the code: the expression and the value it had, the text shown
    /// for them, and how the annotation shows (above the line, with the magic wand's menu, how it expands). A starred
    /// member changes what a value shows, so the value is shown again when stars change.
    /// </summary>
    public class ExpressionViewModel : ObservableObject
    {
        private ExpressionWithValue _expressionWithValue;
        private bool _isExpanded;

        public ExpressionViewModel(ExpressionWithValue expressionWithValue)
        {
            _expressionWithValue = expressionWithValue;
        }

        protected ExpressionViewModel(IEnumerable<IStarsChangedObserver> starsChangedObservers, bool isExpanded)
        {
            _isExpanded = isExpanded;
            foreach (IStarsChangedObserver observer in starsChangedObservers ?? Enumerable.Empty<IStarsChangedObserver>())
            {
                observer.StarsChanged += (sender, args) => RaisePropertyChanged(nameof(ExpressionWithValue));
            }
        }

        public ExpressionWithValue ExpressionWithValue
        {
            get => _expressionWithValue;
            protected set
            {
                Set(ref _expressionWithValue, value);
                RaisePropertyChanged(nameof(DisplayText));
                RaisePropertyChanged(nameof(ExpressionText));
            }
        }

        /// <summary>Whether the annotation's expander is open.</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set => Set(ref _isExpanded, value);
        }

        /// <summary>The value as the annotation shows it.</summary>
        public string DisplayText => ExpressionWithValue == null ? string.Empty : GetDisplayText(ExpressionWithValue);

        /// <summary>The expression as the annotation names it.</summary>
        public string ExpressionText => ExpressionWithValue == null ? string.Empty : GetExpressionText(ExpressionWithValue);

        /// <summary>Where the value is shown, for the menus opened on it.</summary>
        public SolvaVexContext Context => GetContext();

        /// <summary>The context of the menus opened on the value: the expression as the code has it, and its value (none without a value).</summary>
        public ExpressionTextAndValue GetContextData() =>
            ExpressionWithValue?.Value == null ? null : new ExpressionTextAndValue(Context, ExpressionText, ExpressionText, ExpressionWithValue.Value);

        /// <summary>Whether the magic wand (the value's menu) is offered.</summary>
        public virtual bool ShouldShowWand => true;

        /// <summary>Whether the annotation stands above the line of its expression rather than below it.</summary>
        public virtual bool ShouldBeAboveLine => false;

        public virtual ExpantionMode ExpantionMode => ExpantionMode.UserPrefrences;

        /// <summary>Whether there is anything to show.</summary>
        public virtual bool IsVisible => ExpressionWithValue?.Value != null;

        public virtual ExpressionViewModelType ViewModelType => ExpressionViewModelType.Statement;

        protected virtual SolvaVexContext GetContext() => SolvaVexContext.Visualizer;

        protected virtual string GetDisplayText(ExpressionWithValue ev) => ev.DisplayText();

        protected virtual string GetExpressionText(ExpressionWithValue ev) => ev.Expression.ToString();
    }
}

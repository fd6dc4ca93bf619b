using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels
{
    /// <summary>
    /// The quick watch window's view model: an expression and the values shown for it in a watch tree (two or more values
    /// are compared side by side). Evaluating the expression again shows its new value.
    /// </summary>
    public class QuickWatchViewModel : ObservableObject
    {
        private const uint EvaluationTimeout = 10000;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private string _expressionText;

        public QuickWatchViewModel(string expressionText, IExpressionEvaluator expressionEvaluator, IEnumerable<IDataValue> values,
            bool isExpressionReadOnly = false, bool rootExpressionHasSideEffects = false, bool expandFirstLevel = false,
            bool autoEnterConditionalSearch = false)
        {
            _expressionText = expressionText;
            _expressionEvaluator = expressionEvaluator;
            IsExpressionReadOnly = isExpressionReadOnly;
            ExpandFirstLevel = expandFirstLevel;
            Tree = VisualStudioServices.ComponentModel.GetService<Model.WatchTree>();
            Tree.RootExpressionHasSideEffects = rootExpressionHasSideEffects;
            Tree.IsInSearchMode = autoEnterConditionalSearch;
            Tree.SetVariablesBeingPresented(values.ToArray());
            EvaluateCommand = new RelayCommand(_ => Evaluate(), _ => !IsExpressionReadOnly && !string.IsNullOrWhiteSpace(ExpressionText));
        }

        public Model.WatchTree Tree { get; }

        /// <summary>The values were given (compared candidates): the expression only names them.</summary>
        public bool IsExpressionReadOnly { get; }

        /// <summary>The window opens with the first level of the tree expanded.</summary>
        public bool ExpandFirstLevel { get; }

        public string ExpressionText
        {
            get => _expressionText;
            set => Set(ref _expressionText, value);
        }

        public ICommand EvaluateCommand { get; }

        protected void ShowValues(params IDataValue[] values) => Tree.SetVariablesBeingPresented(values);

        private void Evaluate()
        {
            ShowValues(_expressionEvaluator.EvaluateExpression(ExpressionText, EvaluationTimeout));
        }
    }
}

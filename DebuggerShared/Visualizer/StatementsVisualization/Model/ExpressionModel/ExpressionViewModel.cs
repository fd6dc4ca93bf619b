using DebuggerShared.Services;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    /// <summary>The view model of a value shown over a part of the code: the expression and the value it had.</summary>
    public class ExpressionViewModel : ObservableObject
    {
        private ExpressionWithValue _expressionWithValue;

        public ExpressionViewModel(ExpressionWithValue expressionWithValue)
        {
            _expressionWithValue = expressionWithValue;
        }

        public ExpressionWithValue ExpressionWithValue
        {
            get => _expressionWithValue;
            protected set => Set(ref _expressionWithValue, value);
        }
    }
}

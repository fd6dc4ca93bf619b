using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// The values of one statement (a "complete expression") as the statement visualization found them: the statement,
    /// the value of each of its parts, the parts of its conditions that were true (green) and false (red), and the parts it
    /// could not evaluate.
    /// </summary>
    public class CompleteExpressionViewModel : ObservableObject
    {
        private readonly Dictionary<SyntaxNode, ExpressionViewModel> _expressionViewModels = new Dictionary<SyntaxNode, ExpressionViewModel>();

        public CompleteExpressionViewModel(StatementVisualizationResult result, ValuePrecognitionAnalyzer valuePrecognitionAnalyzer)
        {
            ExpressionBeingVisualized = result.ExpressionBeingVisualized;
            ValuesPresented = result.ExpressionValues.Where(v => v.Value != null).ToList();
            UnevalutedNodes = result.UnevaluatedNodes.ToList();
            IReadOnlyList<BooleanVertex> vertices = valuePrecognitionAnalyzer.GetBooleanVertices(ValuesPresented);
            GreenNodes = vertices.Where(v => v.Value).ToList();
            RedNodes = vertices.Where(v => !v.Value).ToList();
        }

        public SyntaxNode ExpressionBeingVisualized { get; }

        /// <summary>The parts of the statement that have a value, in the order the visitor found them.</summary>
        public IReadOnlyList<ExpressionWithValue> ValuesPresented { get; }

        /// <summary>The parts that were not evaluated (a branch not taken, a call not run again).</summary>
        public IReadOnlyList<SyntaxNode> UnevalutedNodes { get; }

        /// <summary>The parts of the statement's conditions that were true.</summary>
        public IReadOnlyList<BooleanVertex> GreenNodes { get; }

        /// <summary>The parts of the statement's conditions that were false.</summary>
        public IReadOnlyList<BooleanVertex> RedNodes { get; }

        public bool IsEmpty => ValuesPresented.Count == 0;

        /// <summary>The view model of the value of <paramref name="node"/> (made once), or null when it has no value.</summary>
        public ExpressionViewModel GetExpressionViewModelFor(SyntaxNode node)
        {
            ExpressionViewModel viewModel;
            if (!_expressionViewModels.TryGetValue(node, out viewModel))
            {
                ExpressionWithValue value = ValuesPresented.FirstOrDefault(v => v.Expression == node)
                                            ?? ValuesPresented.FirstOrDefault(v => v.Expression.Span == node.Span && v.Expression.IsEquivalentTo(node));
                if (value == null)
                {
                    return null;
                }
                viewModel = new ExpressionViewModel(value);
                _expressionViewModels[node] = viewModel;
            }
            return viewModel;
        }
    }
}

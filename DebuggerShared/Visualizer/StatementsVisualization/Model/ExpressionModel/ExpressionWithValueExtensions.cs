using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel
{
    public static class ExpressionWithValueExtensions
    {
        /// <summary>The value of the expression as it is shown over the code (empty while it has none).</summary>
        public static string DisplayText(this ExpressionWithValue expressionWithValue)
        {
            return expressionWithValue.Value == null ? string.Empty : ValueRenderer.RenderValueForDisplay(expressionWithValue.Value, null);
        }
    }
}

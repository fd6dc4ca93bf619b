/*
 * Holds the outcome of visualizing one statement. It records the node being shown, the values
 * found for its sub-expressions, and the nodes left unevaluated. It also records whether the
 * attempt failed and why.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.StatementVisualization
{
	public class StatementVisualizationResult
	{
		/// <summary>
		/// A new result starts as successful with empty lists. A failure is recorded by setting
		/// Succeeded to false and filling FailureReason.
		/// </summary>
		public StatementVisualizationResult(SyntaxNode expressionBeingVisualized)
		{
			ExpressionBeingVisualized = expressionBeingVisualized;
			Succeeded = true;
			UnevaluatedNodes = new List<SyntaxNode>();
			ExpressionValues = new List<ExpressionWithValue>();
		}
		public SyntaxNode ExpressionBeingVisualized { get; private set; }

		public bool Succeeded { get; set; }
		public bool IsMissingDueToConflictingDebuggerOptions { get; set; }
		public string FailureReason { get; set; }
		public IList<SyntaxNode> UnevaluatedNodes { get; set; }
		public IList<ExpressionWithValue> ExpressionValues { get; set; }
	}
}

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.StatementVisualization
{
    /// <summary>
    /// Represents a collection of user expression values, and allows us to bind new values to existing expressions,
    /// as we evaluate them.
    /// </summary>
    public class ExpressionValueBinder
    {
        private readonly ICollection<ExpressionWithValue> _preExecutionVariableValues;
        private readonly ICollection<ExpressionWithValue> _postExecutionVariableValues;
        private readonly StatementVisualizationResult _result;

        /// <summary>
        /// Keyed by the out variable's Location. Adding the same location twice throws
        /// ArgumentException.
        /// </summary>
        private readonly Dictionary<Location, IDataValue> _outVariablesValues;

        private readonly IPreFevvRewriter _preFevvRewriter;

        public ExpressionValueBinder(SyntaxNode targetExpression, ICollection<ExpressionWithValue> preExecutionVariableValues,
            ICollection<ExpressionWithValue> postExecutionVariableValues, IPreFevvRewriter preFevvRewriter = null)
        {
            _preExecutionVariableValues = preExecutionVariableValues;
            _postExecutionVariableValues = postExecutionVariableValues;
            _result = new StatementVisualizationResult(targetExpression);
            _preFevvRewriter = preFevvRewriter;
            _outVariablesValues = new Dictionary<Location, IDataValue>();
        }

        /// <summary>
        /// Gets the result of the statement visualization
        /// </summary>
        public StatementVisualizationResult Result => _result;

        /// <summary>
        /// Binds a value to an expression, marking the intent that this was a unique expression which which it took part of.
        /// </summary>
        public void Bind(SyntaxNode node, IDataValue value)
        {
            // Null and missing values are ignored, so any earlier binding for the node stays in
            // place.
            if (value == null || value is MissingDataValue)
                return;

            // Maps rewritten nodes back to the user's syntax, so lookups and removals must map in
            // the same way.
            node = GetOriginalNode(node);

            // Making it single-entry in the collection
            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == node);
            // At most one entry per node. A later bind replaces the earlier value.
            _result.ExpressionValues.Add(new ExpressionWithValue(node, value));

            // The value is stored before throwing, so the thrown exception still shows in the
            // partial results kept by the visitor.
            if (value.RepresentsThrownException)
                throw new ExceptionDuringStatementEvaluationException();
        }

        /// <summary>
        /// On out variable, we bind the variable with its location
        /// </summary>
        public void BindOutArgument(SyntaxNode node, IDataValue value, Location location)
        {
            Bind(node, value);
            if (location != null)
                _outVariablesValues.Add(location, value);
        }

        /// <summary>
        /// Binds the old value => new value of an evaluated node
        /// </summary>
        public void Bind(SyntaxNode node, IDataValue oldValue, IDataValue newValue)
        {
            if (oldValue == null || newValue == null)
                return;

            node = GetOriginalNode(node);

            // Making it single-entry in the collection
            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == node);

            // Keeps both the old and the new value under the single entry for this node.
            _result.ExpressionValues.Add(new RefExpressionWithValue(node, oldValue, newValue));

            if (newValue.RepresentsThrownException)
                throw new ExceptionDuringStatementEvaluationException();
        }

        /// <summary>
        /// Removes a bound node from our store of bound expressions.
        /// Needed for post-processing, mostly because of <see cref="PreLambdaRewriter"/>, where we need
        /// to remove all nodes which belong to dummy method invocations: (_, _) => x expressions.
        /// </summary>
        public void RemoveBoundNode(SyntaxNode node)
        {
            if (node == null)
                return;

            node = GetOriginalNode(node);

            _result.ExpressionValues.RemoveWhere(ev => ev.Expression == node);
        }

        /// <summary>
        /// Gets a value binding before an execution took place
        /// </summary>
        public IDataValue GetPreExecutionValue(string variable)
        {
            return GetVariableValue(variable, _preExecutionVariableValues);
        }

        /// <summary>
        /// Gets a value bound after an execution took place
        /// </summary>
        public IDataValue GetPostExecutionValue(SyntaxNode node)
        {
            // Matches by node reference and skips GetOriginalNode, so a rewritten node finds
            // nothing unless that exact node was recorded.
            var variableValue = _postExecutionVariableValues.FirstOrDefault(v => v.Expression == node);
            if (variableValue != null)
                return variableValue.Value;

            return null;
        }

        private IDataValue GetVariableValue(string expression, ICollection<ExpressionWithValue> preExecutionVariableValues)
        {
            // Matches by source text, where inner whitespace counts. For example, "a.b" does not
            // match "a . b". The first match wins.
            var variableValue = preExecutionVariableValues.FirstOrDefault(v => v.Expression.ToString() == expression);
            if (variableValue != null)
                return variableValue.Value;

            return null;
        }

        /// <summary>
        /// Gets a newly bound value of a syntax node, typically as the result of an evaluation
        /// </summary>
        public IDataValue GetBoundValue(SyntaxNode node)
        {
            if (node == null)
                return null;

            node = GetOriginalNode(node);

            var variableValue = _result.ExpressionValues.FirstOrDefault(ev => ev.Expression == node);
            // A BlankDataValue counts as unbound.
            if (variableValue == null || variableValue.Value is BlankDataValue)
                return null;

            return variableValue.Value;
        }

        /// <summary>
        /// Marks a statement evaluation as failure
        /// </summary>
        public void MarkFailure(string message)
        {
            _result.Succeeded = false;
            _result.FailureReason = $@"An error occurred while evaluating the expression: {message}";
        }

        /// <summary>
        /// Marks that one of the nodes in this statement was unevaluated.
        /// </summary>
        public void MarkUnevaluated(ExpressionSyntax unevaluated)
        {
            var originalNode = GetOriginalNode(unevaluated);
            _result.UnevaluatedNodes.Add(originalNode);
        }

        private SyntaxNode GetOriginalNode(SyntaxNode node)
        {
            // Without a rewriter, or when it has no mapping, the node is used as is.
            return _preFevvRewriter?.GetOriginalNode(node) ?? node;
        }

        public IEnumerable<IDataValue> GetBoundValues()
        {
            return Result.ExpressionValues.Select(ev => ev.Value);
        }

        public void RemoveSyntaxRewritingGeneratedNodes()
        {
            // Without a rewriter there are no generated nodes to remove.
            var nodesToRemove = _preFevvRewriter?.IgnoredSyntaxRewritingGeneratedNodes;
            if (nodesToRemove == null)
                return;

            foreach (var ignoredNode in nodesToRemove)
            {
                RemoveBoundNode(ignoredNode);
            }
        }

        public bool TryGetOutVarValue(Location location, out IDataValue value)
        {
            // Succeeds only for locations recorded through BindOutArgument.
            return _outVariablesValues.TryGetValue(location, out value);
        }
    }
}

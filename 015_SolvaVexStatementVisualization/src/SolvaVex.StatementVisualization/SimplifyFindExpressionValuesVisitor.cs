/*
 * A visitor that binds debugger values to switch expressions and variable declarators while
 * walking a statement. Switch expressions take the value recorded before execution. Declarators
 * take the value recorded after execution, and that value is bound to both the initializer and the
 * declarator.
 */
using System.Threading;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization
{
    public class SimplifyFindExpressionValuesVisitor : AsyncFindExpressionValuesVisitor
    {
        public SimplifyFindExpressionValuesVisitor(CancellationToken cancellationToken, SemanticModel semanticModel,
            ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, IRoslynTypeAnalyzer roslynTypeAnalyzer)
            : base(cancellationToken, semanticModel, binder, invocationResultObtainer, roslynTypeAnalyzer)
        {
        }

        /// <summary>
        /// Binds only the switch expression. The base implementation is not called. The lookup key
        /// is the expression's full text, including trivia.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            IDataValue switchExpressionValue = this._binder.GetPreExecutionValue(node.Expression.ToFullString());
            this._binder.Bind(node.Expression, switchExpressionValue);
        }

        public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
        {
            // The base visit runs first, so the binding below is added after whatever the base
            // records for this declarator.
            base.VisitVariableDeclarator(node);
            // Declarators with no initializer, or whose initializer is a conditional access such
            // as a?.b, get no post-execution binding.
            if (node.Initializer == null || node.Initializer.Value is ConditionalAccessExpressionSyntax)
                return;

            // Initializers whose symbol is a method satisfying IsLinqMethodsThatReturnIEnumerable
            // are also skipped.
            if (this._semanticModel.GetSymbolInfo(node.Initializer.Value).Symbol is IMethodSymbol symbol && symbol.IsLinqMethodsThatReturnIEnumerable())
                return;

            IDataValue value = this._binder.GetPostExecutionValue(node);
            this.BindDeclaratorValue(node, value);
        }

        /// <summary>
        /// Virtual so subclasses can change how the post-execution value is attached. By default
        /// the same value goes to the initializer expression and to the declarator.
        /// </summary>
        protected virtual void BindDeclaratorValue(VariableDeclaratorSyntax node, IDataValue value)
        {
            this._binder.Bind(node.Initializer.Value, value);
            this._binder.Bind(node, value);
        }
    }
}

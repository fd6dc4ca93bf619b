/*
 * Extends the base expression-value visitor to handle C# 7 syntax: `is` patterns, `is` expressions
 * whose right side names a non-type symbol, and declarators with tuple initializers. Each handler
 * evaluates the operand through Evaluate and binds a boolean PrimitiveDataValue to the node
 * through the shared `_binder`. Any binary expression that is not this `is` form goes to the base
 * visitor.
 */
using System.Threading;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.StatementVisualization.CSharp7
{
    public class SimplifyFindExpressionValuesVisitorVS15 : SimplifyFindExpressionValuesVisitor
    {
        public SimplifyFindExpressionValuesVisitorVS15(CancellationToken cancellationToken, SemanticModel semanticModel, ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, IRoslynTypeAnalyzer roslynTypeAnalyzer) : base(cancellationToken, semanticModel, binder, invocationResultObtainer, roslynTypeAnalyzer)
        {
        }

        protected override void BindDeclaratorValue(VariableDeclaratorSyntax node, IDataValue value)
        {
            // A tuple initializer is not bound to the declarator's value; only the declarator
            // itself receives it.
            if (node.Initializer.Value as TupleExpressionSyntax == null)
                _binder.Bind(node.Initializer.Value, value);
            _binder.Bind(node, value);
        }

        public override void VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            // The result stays false for pattern kinds other than constant and declaration, and
            // for constant comparisons involving other types.
            var res = false;
            var evaluated = Evaluate(node.Expression);
            if (node.Pattern is ConstantPatternSyntax constantPattern)
            {
                var compareTo = Evaluate(constantPattern.Expression);
                if (evaluated.IsNull && compareTo.IsNull)
                    res = true;
                else {
                    var type1 = _roslynTypeAnalyzer.GetDeclaredType(evaluated);
                    var type2 = _roslynTypeAnalyzer.GetDeclaredType(compareTo);
                    // Constant patterns compare by rendered display text, so if both sides render
                    // as "5" the result is true.
                    if (type1.IsStringOrPrimitiveOrDecimalOrEnum() && type2.IsStringOrPrimitiveOrDecimalOrEnum())
                        res = ValueRenderer.RenderValueForDisplay(evaluated, type1) ==
                              ValueRenderer.RenderValueForDisplay(compareTo, type2);
                }
            }

            // The pattern matches when the value's concrete runtime type is, or derives from, the
            // declared pattern type.
            if (node.Pattern is DeclarationPatternSyntax declarationPattern)
                res = _roslynTypeAnalyzer.GetConcreteType(evaluated).IsOrDerivesFrom(
                    _semanticModel.GetSymbolInfo(declarationPattern.Type).Symbol.GetTypeSymbol());

            _binder.Bind(node, new PrimitiveDataValue(res));
        }

        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            // Handles `x is A.B` when `A.B` resolves to something other than a type: the rendered
            // value is compared to the last identifier after TrimEnumNames.
            if (node.Kind() == SyntaxKind.IsExpression &&
                node.Right is QualifiedNameSyntax qualifiedNameSyntax &&
                !(_semanticModel.GetSymbolInfo(qualifiedNameSyntax).Symbol is ITypeSymbol))
            {
                var evaluated = Evaluate(node.Left);
                var comparedTo = qualifiedNameSyntax.Right.Identifier.ValueText.TrimEnumNames();
                _binder.Bind(node,
                    new PrimitiveDataValue(ValueRenderer.RenderValueForDisplay(evaluated,
                                               _roslynTypeAnalyzer.GetConcreteType(evaluated)) == comparedTo));
                return;
            }

            base.VisitBinaryExpression(node);
        }
    }
}

/*
 * Keeps declaration expressions that are assignment targets visible unless their syntax kind alone
 * excludes them.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
    
namespace SolvaVex.StatementVisualization.CSharp7
{
    public class SimplifySanitizerVS15 : SimplifySanitizer
    {
        protected override bool IsNotWorthShowingDataOver(ExpressionWithValue ev)
        {
            var notWorth = base.IsNotWorthShowingDataOver(ev);

            // Applies only when the base rule would hide the value; the syntax-kind check then
            // decides on its own.
            if (notWorth && IsTargetOfAssignment(ev.Expression) && ev.Expression is DeclarationExpressionSyntax)
                notWorth = IsSyntaxKindThatNotWorthToShowing(ev.Expression);

            return notWorth;
        }
    }
}

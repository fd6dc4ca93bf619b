using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach
{
    public partial class SkipToIterationController
    {
        /// <summary>
        /// Whether the debugger can run on to iteration <paramref name="iterationToSkipTo"/> of the loop: one not reached yet
        /// (and within the collection where its size is known), in a loop without a <c>goto</c> or <c>yield return</c>, which
        /// would leave the loop without passing the breakpoints that end the skip.
        /// </summary>
        public bool CanSkipToIteration(ForeachStatementData fe, int iterationToSkipTo)
        {
            if (fe?.ForeachStatement == null || iterationToSkipTo <= fe.CurrentIteration
                || (fe.TotalIterations.HasValue && iterationToSkipTo > fe.TotalIterations.Value))
            {
                return false;
            }
            return !fe.ForeachStatement.Statement.DescendantNodesAndSelf(n => !(n is AnonymousFunctionExpressionSyntax || n is LocalFunctionStatementSyntax))
                .Any(n => n is GotoStatementSyntax || n.IsKind(SyntaxKind.YieldReturnStatement));
        }
    }
}

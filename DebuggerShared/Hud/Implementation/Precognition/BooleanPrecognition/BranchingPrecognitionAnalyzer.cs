using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    /// <summary>
    /// The branches the code the debugger stopped in will not take: for each <c>if</c> ahead of the debugger's position (not
    /// in a loop, which could come round to it with other values) whose condition the debugger can read now and nothing
    /// before it changes, the branch its condition's current value does not choose.
    /// </summary>
    public class BranchingPrecognitionAnalyzer
    {
        private readonly DebugController _debugController;
        private readonly VsSDKExpressionEvaluator _evaluator = new VsSDKExpressionEvaluator();

        public BranchingPrecognitionAnalyzer(DebugController debugController)
        {
            _debugController = debugController;
        }

        public IEnumerable<SyntaxNode> GetDeadCodeBranches()
        {
            DebuggerBreakParseData parseData = _debugController.GetUpdatedParseData();
            SyntaxNode context = parseData?.DebuggedCodeContext;
            if (context == null)
            {
                yield break;
            }
            foreach (IfStatementSyntax ifStatement in context.DescendantNodes().OfType<IfStatementSyntax>())
            {
                if (IsInLoop(ifStatement, context) || !PrecognitionSyntax.IsSideEffectFree(ifStatement.Condition)
                    || !PrecognitionSyntax.IsUnchangedUpTo(ifStatement.Condition, context, parseData.DebuggerPosition, ifStatement))
                {
                    continue;
                }
                DebugValue condition = _evaluator.EvaluateExpression(ifStatement.Condition.ToString());
                if (condition == null || !bool.TryParse(condition.DebuggerValueString, out bool holds))
                {
                    continue;
                }
                SyntaxNode deadBranch = holds ? ifStatement.Else?.Statement : ifStatement.Statement;
                if (deadBranch != null)
                {
                    yield return deadBranch;
                }
            }
        }

        private static bool IsInLoop(SyntaxNode node, SyntaxNode context)
        {
            return node.Ancestors().TakeWhile(n => n != context)
                .Any(n => n is ForStatementSyntax || n is CommonForEachStatementSyntax || n is WhileStatementSyntax || n is DoStatementSyntax);
        }
    }
}

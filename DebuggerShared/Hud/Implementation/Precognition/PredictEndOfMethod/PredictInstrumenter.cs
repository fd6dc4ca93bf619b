using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod
{
    /// <summary>
    /// Rewrites a method into the copy that Predict runs: each loop reports its start, each iteration and its end,
    /// each if the branch it takes, and each local or variable assignment its new value, through calls to
    /// SolvaVex.Debugger.Probe.Predict.Hook tagged "kind:node id" (node ids: <see cref="PredictOrchestrator.GetNodeId"/>).
    /// </summary>
    internal class PredictInstrumenter : CSharpSyntaxRewriter
    {
        internal const string BeginLoopKind = "BeginLoop";
        internal const string BeginInsideLoopKind = "BeginInsideLoop";
        internal const string EndLoopKind = "EndLoop";
        internal const string BranchKind = "Branch";
        internal const string ValueKind = "Value";

        private const string AnnotationKind = "PredictNodeId";
        private const string HookClass = "global::SolvaVex.Debugger.Probe.Predict.Hook";

        public static MethodDeclarationSyntax Instrument(MethodDeclarationSyntax method, IReadOnlyList<SyntaxNode> nodes)
        {
            var ids = new Dictionary<SyntaxNode, int>();
            for (int i = 0; i < nodes.Count; i++)
            {
                ids[nodes[i]] = i;
            }
            var annotated = method.ReplaceNodes(nodes.Where(n => n != method),
                (original, rewritten) => rewritten.WithAdditionalAnnotations(new SyntaxAnnotation(AnnotationKind, ids[original].ToString())));
            return (MethodDeclarationSyntax)new PredictInstrumenter().Visit(annotated);
        }

        public override SyntaxNode VisitBlock(BlockSyntax node)
        {
            var block = (BlockSyntax)base.VisitBlock(node);
            return block.WithStatements(SyntaxFactory.List(Expand(block.Statements)));
        }

        public override SyntaxNode VisitForStatement(ForStatementSyntax node)
        {
            var loop = (ForStatementSyntax)base.VisitForStatement(node);
            return loop.WithStatement(WithIterationCall(loop, loop.Statement));
        }

        public override SyntaxNode VisitForEachStatement(ForEachStatementSyntax node)
        {
            var loop = (ForEachStatementSyntax)base.VisitForEachStatement(node);
            return loop.WithStatement(WithIterationCall(loop, loop.Statement));
        }

        public override SyntaxNode VisitWhileStatement(WhileStatementSyntax node)
        {
            var loop = (WhileStatementSyntax)base.VisitWhileStatement(node);
            return loop.WithStatement(WithIterationCall(loop, loop.Statement));
        }

        public override SyntaxNode VisitDoStatement(DoStatementSyntax node)
        {
            var loop = (DoStatementSyntax)base.VisitDoStatement(node);
            return loop.WithStatement(WithIterationCall(loop, loop.Statement));
        }

        public override SyntaxNode VisitIfStatement(IfStatementSyntax node)
        {
            var ifStatement = (IfStatementSyntax)base.VisitIfStatement(node);
            int? id = GetId(ifStatement);
            if (id == null)
            {
                return ifStatement;
            }
            var thenBlock = Prepend(Call(BranchKind, id + ":1"), ifStatement.Statement);
            var elseBlock = Prepend(Call(BranchKind, id + ":0"), ifStatement.Else?.Statement);
            return ifStatement.WithStatement(thenBlock).WithElse(SyntaxFactory.ElseClause(elseBlock));
        }

        private BlockSyntax WithIterationCall(SyntaxNode loop, StatementSyntax body)
        {
            int? id = GetId(loop);
            return id == null ? Prepend(null, body) : Prepend(Call(BeginInsideLoopKind, id.ToString()), body);
        }

        private BlockSyntax Prepend(StatementSyntax first, StatementSyntax body)
        {
            var statements = new List<StatementSyntax>();
            if (first != null)
            {
                statements.Add(first);
            }
            var block = body as BlockSyntax;
            if (block != null)
            {
                statements.AddRange(block.Statements);
            }
            else if (body != null)
            {
                statements.AddRange(Expand(new[] { body }));
            }
            return SyntaxFactory.Block(statements);
        }

        private IEnumerable<StatementSyntax> Expand(IEnumerable<StatementSyntax> statements)
        {
            foreach (StatementSyntax statement in statements)
            {
                int? id = GetId(statement);
                bool isLoop = statement is ForStatementSyntax || statement is ForEachStatementSyntax ||
                              statement is WhileStatementSyntax || statement is DoStatementSyntax;
                if (isLoop && id != null)
                {
                    yield return Call(BeginLoopKind, id.ToString());
                    yield return statement;
                    yield return Call(EndLoopKind, id.ToString());
                    continue;
                }

                yield return statement;

                var declaration = statement as LocalDeclarationStatementSyntax;
                if (declaration != null && !declaration.IsConst)
                {
                    foreach (VariableDeclaratorSyntax variable in declaration.Declaration.Variables.Where(v => v.Initializer != null))
                    {
                        int? variableId = GetId(variable);
                        if (variableId != null)
                        {
                            yield return ValueCall(variableId.Value, variable.Identifier.ValueText);
                        }
                    }
                }

                ExpressionSyntax target = GetAssignedVariable((statement as ExpressionStatementSyntax)?.Expression);
                int? targetId = target == null ? null : GetId(target);
                if (targetId != null)
                {
                    yield return ValueCall(targetId.Value, target.ToString());
                }
            }
        }

        private static ExpressionSyntax GetAssignedVariable(ExpressionSyntax expression)
        {
            ExpressionSyntax target = (expression as AssignmentExpressionSyntax)?.Left
                                      ?? (expression as PostfixUnaryExpressionSyntax)?.Operand
                                      ?? (expression as PrefixUnaryExpressionSyntax)?.Operand;
            return target is IdentifierNameSyntax ? target : null;
        }

        private static int? GetId(SyntaxNode node)
        {
            SyntaxAnnotation annotation = node.GetAnnotations(AnnotationKind).FirstOrDefault();
            return annotation == null ? (int?)null : int.Parse(annotation.Data);
        }

        private static StatementSyntax Call(string kind, string tag)
        {
            string method = kind == BranchKind ? "LogEnterBranch" : kind;
            return SyntaxFactory.ParseStatement($"{HookClass}.{method}(\"{kind}:{tag}\");");
        }

        private static StatementSyntax ValueCall(int id, string variable)
        {
            return SyntaxFactory.ParseStatement($"{HookClass}.LogLoopValue(\"{ValueKind}:{id}\", (object)({variable}));");
        }
    }
}

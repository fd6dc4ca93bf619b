using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Debugger.Probe.Predict;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    /// <summary>Predict runs the method in the Ilrun interpreter (which runs one evaluation at a time).</summary>
    [Collection("Ilrun")]
    public class PredictOrchestratorTests
    {
        private const string Source = @"
namespace Sample
{
    public static class Numbers
    {
        public static int Sum(int n)
        {
            int total = 0;
            for (int i = 0; i < n; i++)
            {
                if (i % 2 == 0)
                    total += i;
                else
                    total -= 1;
            }
            return total;
        }

        public static int Nested(int[] rows)
        {
            int found = -1;
            foreach (int row in rows)
            {
                int j = 0;
                while (j < row)
                {
                    j++;
                }
                if (row > 2)
                {
                    found = row;
                    break;
                }
            }
            return found;
        }

        public static int Throws(int n)
        {
            int last = 0;
            for (int i = 0; i < n; i++)
            {
                last = 10 / (2 - i);
            }
            return last;
        }

        public static int ListTotal(int n)
        {
            var list = new System.Collections.Generic.List<int>();
            for (int i = 0; i < n; i++) list.Add(i * 10);
            int total = 0;
            foreach (var v in list) total += v;
            return total;
        }

        public static int Total(System.Collections.Generic.List<int> prices, int n)
        {
            int total = 0;
            for (int i = 0; i < n; i++) total += prices == null ? 10 : prices[i];
            return total;
        }

        public static int NoLoop(int a)
        {
            int b = a * 2;
            return b + 1;
        }

        public static int Endless(int n)
        {
            int x = 0;
            while (n > 0) { x++; }
            return x;
        }
    }

    public static class Outer
    {
        public static class Inner
        {
            public static int Twice(int n)
            {
                int total = 0;
                for (int i = 0; i < 2; i++) total += n;
                return total;
            }
        }
    }

    public class Counter
    {
        public int Next(int n)
        {
            return n + 1;
        }
    }
}";

        private static (PredictOrchestrator Orchestrator, PredictState State, MethodDeclarationSyntax Method) Predict(string methodName, params object[] args)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Sample", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            MethodDeclarationSyntax method = tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single(m => m.Identifier.Text == methodName);
            var state = new PredictState();
            var orchestrator = new PredictOrchestrator(state, null);
            orchestrator.Predict(new PredictedMethod(method, compilation.GetSemanticModel(tree), args));
            return (orchestrator, state, method);
        }

        private class SameMethodProvider : IPredictedMethodProvider
        {
            public MethodDeclarationSyntax Method;
            public SemanticModel Model;

            public PredictedMethod GetCurrentMethod() => new PredictedMethod(Method, Model, new object[] { 4 });
        }

        [Fact]
        public void UpdatePredictionRunsTheSameMethodAndArgumentsOnceUnlessForced()
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Sample", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var methods = tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().ToList();
            var provider = new SameMethodProvider
            {
                Method = methods.Single(m => m.Identifier.Text == "ListTotal"),
                Model = compilation.GetSemanticModel(tree)
            };
            var state = new PredictState();
            var orchestrator = new PredictOrchestrator(state, provider);
            int runs = 0;
            orchestrator.PredictEnded += (s, e) => runs++;
            // As the Predict HUD controllers do: a finished prediction makes them ask for it again.
            orchestrator.ExpressionEvaluationDone += (s, e) => orchestrator.UpdatePrediction();

            orchestrator.UpdatePrediction();
            Assert.Equal(1, runs);

            orchestrator.UpdatePrediction(force: true);
            Assert.Equal(2, runs);

            // A break in a method without a loop drops the earlier method's loops; back there, they are predicted again.
            provider.Method = methods.Single(m => m.Identifier.Text == "NoLoop");
            Assert.Equal(PredictionResultStatus.Failure, orchestrator.UpdatePrediction().Result.Status);
            Assert.Empty(state.InnerStatesFlatten);
            provider.Method = methods.Single(m => m.Identifier.Text == "ListTotal");
            orchestrator.UpdatePrediction();
            Assert.Equal(new[] { 4, 4 }, state.InnerStatesFlatten.Select(p => p.TotalIterationsOneBased));
        }

        [Fact]
        public void PredictionGivesTheValuesOfEachIterationAndTheBranchTaken()
        {
            var (orchestrator, state, method) = Predict("Sum", 4);

            Assert.Null(orchestrator.FailureReason);
            Assert.Equal(0, orchestrator.ReturnValue);
            PredictLoopState loop = state.GetPart(method.DescendantNodes().OfType<ForStatementSyntax>().Single());
            Assert.Equal(4, loop.TotalIterationsOneBased);

            var total = method.DescendantNodes().OfType<AssignmentExpressionSyntax>().Select(a => a.Left).ToList();
            int addedTo = orchestrator.GetNodeId(total[0]), subtractedFrom = orchestrator.GetNodeId(total[1]);
            Assert.Equal(new object[] { 0, 1 }, loop.Iterations.Where(i => i.Values.ContainsKey(addedTo)).Select(i => i.Values[addedTo].Single()));
            Assert.Equal(new object[] { -1, 0 }, loop.GetValuesOfNode(subtractedFrom));

            int ifId = orchestrator.GetNodeId(method.DescendantNodes().OfType<IfStatementSyntax>().Single());
            Assert.Equal(new[] { true, false, true, false }, loop.Iterations.Select(i => i.Branches[ifId].Single()));
            Assert.Equal(System.Tuple.Create(2, 2), orchestrator.GetBranchTrueFalseCounts(loop, ifId));

            // End of method: the locals as the method leaves them.
            var declarator = method.DescendantNodes().OfType<VariableDeclaratorSyntax>().First();
            Assert.Equal(0, orchestrator.EndOfMethodValues[orchestrator.GetNodeId(declarator)]);
            Assert.Equal(1, orchestrator.EndOfMethodValues[addedTo]);
            Assert.Equal(0, orchestrator.EndOfMethodValues[subtractedFrom]);
        }

        [Fact]
        public void IterationNavigationStaysWithinTheLoopAndIsAnnounced()
        {
            var (orchestrator, state, method) = Predict("Sum", 3);
            PredictLoopState loop = state.InnerStatesFlatten.Single();
            PredictLoopState changed = null;
            state.IterationChanged += (s, e) => changed = e.Part;

            Assert.Equal(1, orchestrator.GetParentLoopCurrentIteration(loop.PartId));
            orchestrator.UpdateSelectedPart(loop);
            orchestrator.UpdateCurrentIterationForSelectedPart(9);

            Assert.Same(loop, changed);
            Assert.Equal(3, orchestrator.GetParentLoopCurrentIteration(loop.PartId));
            int ifId = orchestrator.GetNodeId(method.DescendantNodes().OfType<IfStatementSyntax>().Single());
            Assert.Equal(2, orchestrator.GetIterationIndexInBranch(2, loop, ifId));
        }

        [Fact]
        public void ThePredictPartShowsTheIterationItIsAtAndFollowsNavigation()
        {
            var (orchestrator, state, _) = Predict("Sum", 4);
            PredictLoopState loop = state.InnerStatesFlatten.Single();
            var part = new PredictPartViewModel(orchestrator, state, loop);
            var changed = new List<string>();
            part.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("1 \\ 4", part.IterationsState);
            orchestrator.UpdateSelectedPart(loop);
            orchestrator.UpdateCurrentIterationForSelectedPart(3);
            Assert.Equal(3, part.CurrentIteration);
            Assert.Equal("3 \\ 4", part.IterationsState);
            Assert.Contains(nameof(PredictPartViewModel.IterationsState), changed);

            // With Predict turned off the part shows the count alone
            orchestrator.TogglePrediction();
            Assert.Equal("4", part.IterationsState);
        }

        [Fact]
        public void NestedLoopsKeepTheirOwnIterationsAndABreakEndsTheLoop()
        {
            var (orchestrator, state, method) = Predict("Nested", new[] { 1, 2, 3, 4 });

            Assert.Equal(3, orchestrator.ReturnValue);
            PredictLoopState rows = state.GetPart(method.DescendantNodes().OfType<ForEachStatementSyntax>().Single());
            PredictLoopState inner = state.GetPart(method.DescendantNodes().OfType<WhileStatementSyntax>().Single());
            Assert.Equal(3, rows.TotalIterationsOneBased);
            Assert.Equal(1 + 2 + 3, inner.TotalIterationsOneBased);
            int j = orchestrator.GetNodeId(method.DescendantNodes().OfType<PostfixUnaryExpressionSyntax>().Single().Operand);
            Assert.Equal(new object[] { 1, 1, 2, 1, 2, 3 }, inner.GetValuesOfNode(j));
            Assert.Empty(rows.GetValuesOfNode(j));
        }

        [Fact]
        public void AMethodWhoseLocalsHoldObjectsIsPredictedToItsEnd()
        {
            var (orchestrator, state, method) = Predict("ListTotal", 4);

            Assert.Null(orchestrator.FailureReason);
            Assert.Equal(60, orchestrator.ReturnValue);
            PredictLoopState fill = state.GetPart(method.DescendantNodes().OfType<ForStatementSyntax>().Single());
            PredictLoopState sum = state.GetPart(method.DescendantNodes().OfType<ForEachStatementSyntax>().Single());
            Assert.Equal(4, fill.TotalIterationsOneBased);
            Assert.Equal(4, sum.TotalIterationsOneBased);
            int total = orchestrator.GetNodeId(method.DescendantNodes().OfType<AssignmentExpressionSyntax>().Single().Left);
            Assert.Equal(new object[] { 0, 10, 30, 60 }, sum.GetValuesOfNode(total));
            // The list itself is kept, as a proxy of the object in the interpreter, and shows the interpreter's text.
            Assert.Equal("System.Collections.Generic.List`1[System.Int32]", orchestrator.EndOfMethodValues[orchestrator.GetNodeId(method.DescendantNodes().OfType<VariableDeclaratorSyntax>().First())].ToString());
        }

        [Fact]
        public void AMethodOfANestedClassOrTakingAGenericTypeIsPredicted()
        {
            var nested = Predict("Twice", 3).Orchestrator;
            Assert.Null(nested.FailureReason);
            Assert.Equal(6, nested.ReturnValue);
            // No list: the default price.
            var list = Predict("Total", null, 3).Orchestrator;
            Assert.Null(list.FailureReason);
            Assert.Equal(30, list.ReturnValue);
        }

        [Fact]
        public void AMethodThatThrowsKeepsTheIterationsBeforeTheException()
        {
            var (orchestrator, state, method) = Predict("Throws", 5);

            Assert.Contains("throws", orchestrator.FailureReason);
            PredictLoopState loop = state.InnerStatesFlatten.Single();
            Assert.Equal(3, loop.TotalIterationsOneBased);
            int last = orchestrator.GetNodeId(method.DescendantNodes().OfType<AssignmentExpressionSyntax>().Single().Left);
            Assert.Equal(new object[] { 5, 10 }, loop.GetValuesOfNode(last));
        }

        [Fact]
        public void AnEndlessLoopIsCutAndItsCountMarkedAsIncomplete()
        {
            var (orchestrator, state, _) = Predict("Endless", 1);

            Assert.NotNull(orchestrator.FailureReason);
            PredictLoopState loop = state.InnerStatesFlatten.Single();
            Assert.True(loop.TotalIterationsOneBased > 100);
            Assert.Equal(loop.TotalIterationsOneBased + "+", loop.TotalIterationsOneBasedString);
        }

        [Fact]
        public void TheBranchAndLoopQueriesHandOutTheRecordedValuesByIteration()
        {
            var (orchestrator, state, method) = Predict("Sum", 4);
            PredictLoopState loop = state.InnerStatesFlatten.Single();
            int ifId = orchestrator.GetNodeId(method.DescendantNodes().OfType<IfStatementSyntax>().Single());

            IDataValue branch = orchestrator.GetBranchTrueFalseValues(loop, ifId).Result;
            IDataValue booleans = branch.GetMemberForComparison("Booleans");
            Assert.Equal(new object[] { true, false, true, false }, booleans.DataMembers.Select(b => b.PrimitiveValue));
            Assert.Equal(new int?[] { 1, 2, 3, 4 }, booleans.DataMembers.Select(b => PredictOrchestrator.ParseIterationNumber(b.DisplayName)));
            // Each row of "Values" holds what its iteration gave the variables: the second subtracted one from total (0).
            IDataValue second = branch.GetMemberForComparison("Values").DataMembers[1];
            Assert.Equal("[2]", second.DisplayName);
            Assert.Equal(-1, second.GetMemberForComparison("total").PrimitiveValue);
            // The hook reads the same branches back from the calls the interpreted method made.
            Assert.Equal(new[] { true, false, true, false }, Hook.GetBranchTrueFalseValues(ifId, loop.PathFromRootToCurrent).Booleans);

            int addedTo = orchestrator.GetNodeId(method.DescendantNodes().OfType<AssignmentExpressionSyntax>().First().Left);
            IDataValue values = orchestrator.GetAllValuesOfNodeInLoop(loop, addedTo).Result;
            Assert.Equal(new[] { "[1]", "[3]" }, values.DataMembers.Select(v => v.DisplayName));
            Assert.Equal(new object[] { 0, 1 }, values.DataMembers.Select(v => v.PrimitiveValue));
            Assert.Equal(System.Tuple.Create(1, 2), orchestrator.MapLoopVariableIterationsToParentLoopIterations(addedTo, loop.PartId, 2));
        }

        [Fact]
        public void InnerLoopBranchesAndValuesStayWithTheirOwnLoop()
        {
            var (orchestrator, state, method) = Predict("Nested", new[] { 1, 2, 3, 4 });
            PredictLoopState rows = state.GetPart(method.DescendantNodes().OfType<ForEachStatementSyntax>().Single());
            PredictLoopState inner = state.GetPart(method.DescendantNodes().OfType<WhileStatementSyntax>().Single());
            int ifId = orchestrator.GetNodeId(method.DescendantNodes().OfType<IfStatementSyntax>().Single());

            Assert.Equal(new[] { rows.PartId, inner.PartId }, inner.PathFromRootToCurrent);
            Assert.Equal(new[] { false, false, true }, Hook.GetBranchTrueFalseValues(ifId, rows.PathFromRootToCurrent).Booleans);
            Assert.Empty(Hook.GetBranchTrueFalseValues(ifId, inner.PathFromRootToCurrent).Booleans);
            Assert.Empty(orchestrator.GetBranchTrueFalseValues(inner, ifId).Result.GetMemberForComparison("Booleans").DataMembers);
        }

        [Fact]
        public void PredictEndedSaysHowFarThePredictionGot()
        {
            Assert.Equal(PredictionResultStatus.Success, StatusOf("Sum", 3));
            Assert.Equal(PredictionResultStatus.PartialFailure, StatusOf("Endless", 1));
            // An instance method needs the debugged object: it cannot be run at all.
            Assert.Equal(PredictionResultStatus.Failure, StatusOf("Next", 1));
        }

        private static PredictionResultStatus StatusOf(string methodName, params object[] args)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Sample", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            MethodDeclarationSyntax method = tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single(m => m.Identifier.Text == methodName);
            var orchestrator = new PredictOrchestrator(new PredictState(), null);
            PredictEvaluationDoneEventArgs done = null;
            orchestrator.ExpressionEvaluationDone += (s, e) => done = e;
            orchestrator.Predict(new PredictedMethod(method, compilation.GetSemanticModel(tree), args));
            Assert.Equal(done.PredictionResult.Status != PredictionResultStatus.Failure, done.Succeeded);
            return done.PredictionResult.Status;
        }
    }
}

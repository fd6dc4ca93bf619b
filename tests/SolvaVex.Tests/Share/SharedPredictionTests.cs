using System;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.CloudDebugger.Protocol;
using SolvaVex.DebuggerSharedPro.Services.Share;
using Xunit;

namespace SolvaVex.Tests.Share
{
    /// <summary>What the shared state takes from Predict (Predict runs in the Ilrun interpreter, one run at a time).</summary>
    [Collection("Ilrun")]
    public class SharedPredictionTests
    {
        private const string Source = @"
namespace Sample
{
    public static class Rows
    {
        public static int Find(int[] rows)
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
                    found = Twice(row) - Twice(1);
                    break;
                }
            }
            return System.Math.Abs(found);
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

        public static int Twice(int x) { return x * 2; }
    }
}";

        private class MethodProvider : IPredictedMethodProvider
        {
            public PredictedMethod Method;

            public PredictedMethod GetCurrentMethod() => Method;
        }

        private static PredictedMethod Method(string name, params object[] args)
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            var compilation = CSharpCompilation.Create("Sample", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var method = tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single(m => m.Identifier.Text == name);
            return new PredictedMethod(method, compilation.GetSemanticModel(tree), args);
        }

        [Fact]
        public void TheValuesOfEachIterationOfANodeComeFromTheInnermostLoopThatHoldsIt()
        {
            PredictedMethod method = Method("Find", new[] { 1, 3 });
            var orchestrator = new PredictOrchestrator(new PredictState(), null);
            orchestrator.Predict(method);
            var extractor = new OzDebuggerStateExtractor(orchestrator, null, new LanguageServiceFactory(null), null, null, null, null, null, null, null, null);

            // j counts in the while loop: four rounds over the two rows (1, then 1 2 3), not the last j of each row.
            int j = orchestrator.GetNodeId(method.Method.DescendantNodes().OfType<PostfixUnaryExpressionSyntax>().Single().Operand);
            OzValue[] rounds = extractor.GetValuesForEachIteration(j).Result;
            Assert.Equal(new[] { "[1]", "[2]", "[3]", "[4]" }, rounds.Select(v => v.Name));
            Assert.Equal(new[] { "1", "1", "2", "3" }, rounds.Select(v => v.Value));

            // found is given in the foreach loop, in its second row only.
            int found = orchestrator.GetNodeId(method.Method.DescendantNodes().OfType<AssignmentExpressionSyntax>().Single().Left);
            OzValue[] rows = extractor.GetValuesForEachIteration(found).Result;
            Assert.Equal(new[] { "[2]" }, rows.Select(v => v.Name));
            Assert.Equal(new[] { "4" }, rows.Select(v => v.Value));

            // A node in no loop has no values by iteration.
            int declared = orchestrator.GetNodeId(method.Method.DescendantNodes().OfType<VariableDeclaratorSyntax>().First());
            Assert.Empty(extractor.GetValuesForEachIteration(declared).Result);
        }

        [Fact]
        public void UpdatePredictionGivesThePredictionOrWhyThereIsNone()
        {
            var provider = new MethodProvider { Method = Method("Throws", 5) };
            var orchestrator = new PredictOrchestrator(new PredictState(), provider);

            // A method without a loop is predicted for Share only when asked to.
            provider.Method = Method("Twice", 2);
            Assert.Equal(PredictionResultStatus.Failure, orchestrator.UpdatePrediction().Result.Status);
            PredictionResult twice = orchestrator.UpdatePrediction(false, true).Result;
            Assert.Equal(PredictionResultStatus.Success, twice.Status);

            orchestrator.TogglePrediction();
            PredictionResult off = orchestrator.UpdatePrediction(true, true).Result;
            Assert.Equal(PredictionResultStatus.Failure, off.Status);
            Assert.NotNull(off.ErrorMessage);
            Assert.Null(off.PurpleLineData);
            Assert.Empty(orchestrator.GetGoToExecutionMethods());
        }

        [Fact]
        public void ThePurpleLineRunsToWherePredictStoppedAndEachStepIsTimed()
        {
            var provider = new MethodProvider { Method = Method("Find", new[] { 1, 3 }) };
            var orchestrator = new PredictOrchestrator(new PredictState(), provider);

            PredictionResult whole = orchestrator.UpdatePrediction().Result;
            BlockSyntax body = provider.Method.Method.Body;
            Assert.Equal(body.Span, whole.PurpleLineData.PredictSpan);
            Assert.Same(provider.Method.Method, whole.PurpleLineData.PredictNode);
            Assert.True(whole.InstrumentationTimeSpan > TimeSpan.Zero);
            Assert.True(whole.PredictTimeSpan > TimeSpan.Zero);
            Assert.True(whole.GetValuesTimeSpan > TimeSpan.Zero);

            // Throws(5) divides by zero in the loop's third round: the line ends where that round began.
            provider.Method = Method("Throws", 5);
            PredictionResult thrown = orchestrator.UpdatePrediction().Result;
            Assert.Equal(PredictionResultStatus.CompleteFailure, thrown.Status);
            var loop = provider.Method.Method.DescendantNodes().OfType<ForStatementSyntax>().Single();
            Assert.Same(loop, thrown.PurpleLineData.PredictNode);
            Assert.Equal(provider.Method.Method.Body.SpanStart, thrown.PurpleLineData.PredictSpan.Start);
            Assert.Equal(loop.Statement.SpanStart, thrown.PurpleLineData.PredictSpan.End);
        }

        [Fact]
        public void GoToExecutionOffersEachSourceMethodThePredictedMethodCallsOnce()
        {
            var provider = new MethodProvider();
            var orchestrator = new PredictOrchestrator(new PredictState(), provider);
            Assert.Empty(orchestrator.GetGoToExecutionMethods());

            provider.Method = Method("Find", new[] { 1, 3 });
            orchestrator.UpdatePrediction();

            // Twice is called twice and has source; Math.Abs has none.
            Assert.Equal(new[] { "Twice" }, orchestrator.GetGoToExecutionMethods().Cast<MethodDeclarationSyntax>().Select(m => m.Identifier.Text));
        }
    }
}

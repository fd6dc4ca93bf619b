using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    public class EvaluateSideEffectOnceTests
    {
        private const string Source = @"
class C
{
    static int Twice(int x) { return x * 2; }
    static int Half(int x) { return x / 2; }
    static int Other(int x) { return x; }
    static int M(int a, int b)
    {
        var r = Other(a) + Twice(Half(b));
        return r;
    }
}";

        [Fact]
        public void AMethodCallStaysUnevaluatedUntilTheUserAllowsItAndTheCallsWithinIt()
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            SemanticModel model = CSharpCompilation.Create("c", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            int position = Source.IndexOf("var r");
            SyntaxNode statement = SimplifyStatementFinder.GetNodeToVisualize(tree, position);
            var locals = new[] { ExpressionWithValue.Create("a", new PrimitiveDataValue(2, "a")), ExpressionWithValue.Create("b", new PrimitiveDataValue(8, "b")) }.ToList();
            var allowed = new BreakStateAllowedSideEffectsMethodRepository(new DebugController(null, null, null));
            StatementVisualizationResult result = new SimplifyFindExpressionValuesVisitorVS15(CancellationToken.None, model,
                new ExpressionValueBinder(statement, locals, new List<ExpressionWithValue>()),
                new DebuggerInvocationResultObtainer(new VsSDKExpressionEvaluator(), allowed), new DebuggerRoslynTypeAnalyzer(model, position)).FindValues(statement);
            var repository = new CompleteExpressionViewModelRepository(null, null, new ValuePrecognitionAnalyzer());
            repository.Update(result);

            // The calls are shown unevaluated, each naming its method; the sum over them has no value
            var calls = repository.ActiveVisualizationViewModel.ValuesPresented.Where(v => v.Value is SideEffectCausingValue).ToList();
            Assert.Equal(new[] { "Half(b)", "Other(a)", "Twice(Half(b))" }, calls.Select(c => c.Expression.ToString()).OrderBy(t => t));
            Assert.DoesNotContain(repository.ActiveVisualizationViewModel.ValuesPresented, v => v.Expression is BinaryExpressionSyntax);

            var command = new EvaluateSideEffectOnceContextCommandPro(allowed, new PredictOrchestrator(new PredictState(), null), repository);
            IMethodSymbol Method(string name) => model.Compilation.GetTypeByMetadataName("C").GetMembers(name).OfType<IMethodSymbol>().Single();
            var outer = calls.Single(c => c.Expression.ToString() == "Twice(Half(b))").Value;
            Assert.False(command.CanExecute(new ExpressionTextAndValue(SolvaVexContext.Local, "b", "b", locals[1].Value)));

            command.Execute(new ExpressionTextAndValue(SolvaVexContext.Local, "Twice(Half(b))", "Twice(Half(b))", outer));

            Assert.True(allowed.IsAllowed(Method("Twice")));
            Assert.True(allowed.IsAllowed(Method("Half")));
            Assert.False(allowed.IsAllowed(Method("Other")));
        }
    }
}

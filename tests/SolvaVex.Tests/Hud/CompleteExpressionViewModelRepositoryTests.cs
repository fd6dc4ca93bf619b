using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    public class CompleteExpressionViewModelRepositoryTests
    {
        private const string Source = @"class C
{
    bool M(int a, int b, bool flag)
    {
        var r = a + b > 2 && flag;
        return r;
    }
}";

        [Fact]
        public void TheValueOfAPartOfTheShownStatementIsFoundThroughTheStatementThatHoldsItAndItsConditionsAreColoured()
        {
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source);
            SemanticModel model = CSharpCompilation.Create("c", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            int position = Source.IndexOf("var r");
            SyntaxNode statement = SimplifyStatementFinder.GetNodeToVisualize(tree, position);
            var locals = new[] { ExpressionWithValue.Create("a", new PrimitiveDataValue(2, "a")), ExpressionWithValue.Create("b", new PrimitiveDataValue(3, "b")),
                ExpressionWithValue.Create("flag", new PrimitiveDataValue(false, "flag")) }.ToList();
            var binder = new ExpressionValueBinder(statement, locals, new List<ExpressionWithValue> { new ExpressionWithValue(statement, new PrimitiveDataValue(false, "r")) });
            StatementVisualizationResult result = new SimplifyFindExpressionValuesVisitorVS15(CancellationToken.None, model, binder,
                new DebuggerInvocationResultObtainer(new VsSDKExpressionEvaluator(), new BreakStateAllowedSideEffectsMethodRepository(new SafeDebuggerShared.Visualizer.Controller.DebugController(null, null, null))), new DebuggerRoslynTypeAnalyzer(model, position)).FindValues(statement);

            var repository = new CompleteExpressionViewModelRepository(null, null, new ValuePrecognitionAnalyzer());
            int updates = 0;
            repository.ViewModelsUpdated += (s, e) => updates++;
            repository.Update(result);

            SyntaxNode sum = tree.GetRoot().DescendantNodes().OfType<BinaryExpressionSyntax>().Single(n => n.ToString() == "a + b");
            CompleteExpressionViewModel viewModel = repository.GetCorrespondingViewModel(sum, true);
            Assert.Same(repository.ActiveVisualizationViewModel, viewModel);
            Assert.True(repository.IsSimplifyOpen());
            Assert.Equal("5", viewModel.GetExpressionViewModelFor(sum).ExpressionWithValue.Value.ToString());
            Assert.Null(repository.GetCorrespondingViewModel(sum, false));
            // The comparison was true, flag and the whole condition false; the sum and the assignment are no parts of the condition
            Assert.Equal(new[] { "a + b > 2" }, viewModel.GreenNodes.Select(v => v.SyntaxNode.ToString()));
            Assert.Equal(new[] { "a + b > 2 && flag", "flag" }, viewModel.RedNodes.Select(v => v.SyntaxNode.ToString()).OrderBy(t => t));
            Assert.Null(repository.GetCorrespondingViewModel(tree.GetRoot().DescendantNodes().OfType<ReturnStatementSyntax>().Single(), true));

            // The debugger ran on: nothing is shown
            repository.Update(null);
            Assert.Empty(repository.GetVisibleViewModels());
            Assert.False(repository.IsSimplifyOpen());
            Assert.Equal(2, updates);
        }
    }
}

using System.Linq;
using DebuggerShared.Commands.QuickActions.Context;
using DebuggerShared.ContextActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.ContextActions.DeclarationActions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;
using Xunit;

namespace SolvaVex.Tests.ContextActions
{
    /// <summary>The caret's quick actions are offered by what the code under the caret is, and where the debugger stands.</summary>
    public class CaretContextTests
    {
        private const string Source = @"class Shop
{
    int _count;
    int Total(int price)
    {
        var total = price *
            _count;
        Log(total);
        return total;
    }
    void Log(int value) { }
}";

        // The caret context as the caret context finder makes it, the debugger stopped at the declaration of 'total'.
        private static CaretContextData ContextAt(string textUnderCaret, int occurrence = 0)
        {
            var tree = CSharpSyntaxTree.ParseText(Source, path: "Shop.cs");
            var model = CSharpCompilation.Create("Shop", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            int position = IndexOf(textUnderCaret, occurrence);
            tree.GetRoot().TryFindNode(new Microsoft.CodeAnalysis.Text.TextSpan(position, 0), out SyntaxNode node);
            var expression = CompleteExpressionFinder.GetCompleteExpressionAt(tree, position);
            var parseData = new DebuggerBreakParseData("Shop.cs", tree, model, new DebuggerPosition(6, 9));
            var caret = new DebuggerPosition(tree.GetLineSpan(new Microsoft.CodeAnalysis.Text.TextSpan(position, 0)).StartLinePosition);
            var context = new CaretContextData
            {
                CurrentFileSyntaxTree = tree,
                CurrentFileFullPath = "Shop.cs",
                CaretLocation = caret,
                NodeUnderCaret = node,
                ExpressionUnderCaret = expression,
                SemanticModel = model,
                ExpressionText = ExpressionUnderCaretObtainHelper.GetExpressionText(tree, position, expression),
                CaretOnCurrentInstruction = caret.IsInside(parseData.NextStatementToExecute.GetCodeRange()),
                CaretInDebuggedContext = parseData.IsInsideDebuggedContext(caret)
            };
            if (expression != null)
            {
                context.SymbolUnderCaret = model.GetSymbolInfo(expression).Symbol;
                context.SymbolTypeUnderCaret = model.GetTypeInfo(expression).Type;
            }
            if (node is VariableDeclaratorSyntax declarator)
            {
                context.SymbolUnderCaret = model.GetDeclaredSymbol(declarator);
                context.SymbolTypeUnderCaret = (context.SymbolUnderCaret as ILocalSymbol)?.Type;
            }
            return context;
        }

        private static int IndexOf(string text, int occurrence)
        {
            int index = -1;
            for (int i = 0; i <= occurrence; i++)
                index = Source.IndexOf(text, index + 1, System.StringComparison.Ordinal);
            return index;
        }

        [Fact]
        public void AValueUnderTheCaretCanBeEvaluatedButACallOrTheVariableStillBeingDeclaredCannot()
        {
            var field = ContextAt("_count", 1);
            Assert.True(field.CanEvaluateExpressionUnderCaret());
            Assert.True(field.CaretInDebuggedContext);
            Assert.True(field.IsCaretAndNextStatementAVariableDeclaration());

            // The whole expression under the caret, on one line.
            var product = ContextAt("*");
            Assert.Equal("price * _count", product.ExpressionText);
            Assert.True(product.CanEvaluateExpressionUnderCaret());

            Assert.False(ContextAt("Log(").CanEvaluateExpressionUnderCaret());

            // 'total' is declared by the statement the debugger executes next: it has no value yet.
            var declared = ContextAt("total");
            Assert.IsType<VariableDeclaratorSyntax>(declared.NodeUnderCaret);
            Assert.True(declared.CaretOnCurrentInstruction);
            Assert.False(declared.IsCaretAndNextStatementAVariableDeclaration());

            var usedLater = ContextAt("total", 1);
            Assert.False(usedLater.CaretOnCurrentInstruction);
            Assert.True(usedLater.IsCaretAndNextStatementAVariableDeclaration());
        }

        [Fact]
        public void DeclarationActionsAreOfferedOnTheNameOfADeclaredTypeMemberOrFieldOnly()
        {
            var type = DeclarationMarginItemsProvider.FindDeclaration(ContextAt("Shop"));
            Assert.IsType<ClassDeclarationSyntax>(type.Declaration);
            Assert.Equal("Shop", type.ContainingType.Name);
            var field = DeclarationMarginItemsProvider.FindDeclaration(ContextAt("_count"));
            Assert.Equal(("_count", "Shop", "Shop.cs"), (field.Name, field.ContainingType.Name, field.DocumentFullPath));
            Assert.IsType<MethodDeclarationSyntax>(DeclarationMarginItemsProvider.FindDeclaration(ContextAt("Log", 1)).Declaration);

            Assert.Null(DeclarationMarginItemsProvider.FindDeclaration(ContextAt("Log"))); // a call
            Assert.Null(DeclarationMarginItemsProvider.FindDeclaration(ContextAt("price"))); // a parameter
            Assert.Null(DeclarationMarginItemsProvider.FindDeclaration(ContextAt("int"))); // the field's type
            Assert.Null(DeclarationMarginItemsProvider.FindDeclaration(ContextAt("total"))); // a local
        }

        [Fact]
        public void CodeIsPutOnOneLineWithoutTouchingItsStrings()
        {
            Assert.Equal("a . Where( x=>x>1 )", CodeFormattingHelper.GetWhitespaceNormalizedCode("a .\r\n    Where( x=>x>1 )"));
            Assert.Equal("s + \"two  spaces\"", CodeFormattingHelper.GetWhitespaceNormalizedCode("s +\n   \"two  spaces\""));
            Assert.Equal("a.b", CodeFormattingHelper.GetWhitespaceNormalizedCode("a.b /* c */"));
        }
    }
}

using System.Linq;
using DebuggerShared;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context;
using SolvaVex.StatementVisualization;
using SolvaVex.Tests.Commands;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    public class HudValueMenuTests
    {
        [Fact]
        public void AValueOverTheCodeOffersItsMenuOnTheExpressionAsTheCodeHasIt()
        {
            // The debugger names the item by its collection's debug view; the HUD shows it over the code's own expression.
            var value = new DebugValue(new DebugValueTests.Property("[0]", "(new System.Linq.SystemCore_EnumerableDebugView(prices)).Items[0]", "int", "7"), false);
            var viewModel = new ExpressionViewModel(new ExpressionWithValue(SyntaxFactory.ParseExpression("prices[0]"), value));
            // The commands that need the editor windows or the debugged process are left out (their items are not offered).
            var factory = new SimplifyContextMenuFactory(new AddToWatchMenuItemBuilder(new AddToWatchContextCommand()), new CompareMenuItemBuilder(null, null),
                new CopyMenuItemBuilder(new CopyContextCommand()), new CopyExpressionMenuItemBuilder(new CopyExpressionContextCommand()),
                new CopyValueMenuItemBuilder(new CopyValueContextCommand()), new AddConditionalBreakpointMenuItemBuilder(null),
                new CreateTracepointMenuItemBuilder(null), new ShowAllInstancesMenuItemBuilder(null));

            var offered = factory.GetContextMenuItems(viewModel.GetContextData()).Where(item => item.IsVisible).ToList();

            Assert.Equal(new[] { "Copy", "Copy expression", "Copy value", "Add to watch: prices[0]", null }, offered.Select(item => item.Header?.ToString()));
            var context = (ExpressionTextAndValue)offered[1].CommandParameter;
            Assert.Equal("prices[0]", context.ExpressionText);
            Assert.Same(value, context.Value);
        }
    }
}

using DebuggerShared;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.Tests.Commands;
using Xunit;

namespace SolvaVex.Tests.Tracepoints
{
    public class ConditionPredicateTests
    {
        [Fact]
        public void ABreakpointConditionBuiltFromAValueNamesItAsALiteralOrElseByItsText()
        {
            var count = new DebugValue(new DebugValueTests.Property("count", "order.Count", "int", "42"), false);
            var order = new DebugValue(new DebugValueTests.Property("order", "order", "Shop.Order", "{Shop.Order}"), false);

            Assert.Equal("(order.Count) == 42", AddConditionalBreakpointContextCommand.CreatePredicateForValue(new ExpressionTextAndValue(SolvaVexContext.Visualizer, "Count", "order.Count", count)));
            Assert.Equal("(order).ToString() == \"Shop.Order\"", AddConditionalBreakpointContextCommand.CreatePredicateForValue(new ExpressionTextAndValue(SolvaVexContext.Visualizer, "order", "order", order)));
            // A setter breakpoint on the value breaks when the property is set to something else.
            Assert.Equal("value != 42", AddSetterBreakpointContextCommand.CreatePredicateForValue(new ExpressionTextAndValue(SolvaVexContext.Visualizer, "Count", "order.Count", count)));
            Assert.Equal("value.ToString() == \"Shop.Order\"", AddSetterBreakpointContextCommand.CreatePredicateForValue(new ExpressionTextAndValue(SolvaVexContext.Visualizer, "order", "order", order)));
        }
    }
}

using SolvaVex.DebuggerSharedPro.Services;
using Xunit;

namespace SolvaVex.Tests.Breakpoints
{
    public class TracepointMessageTests
    {
        [Fact]
        public void MessagePrintedForATracepointNamesItsRevisionAndCallStack()
        {
            string breakpointMessage = DebuggerExpressionGenerator.GetExpression(12, "Name was set to {value} on {this}");

            // The tracepoint's own message is read back from the debugger's breakpoint.
            Assert.Equal("Name was set to {value} on {this}", DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(breakpointMessage));

            // The debugger evaluates the braces and expands $CALLSTACK when it prints the message.
            string printed = breakpointMessage.Replace("{value}", "\"Bob\"").Replace("{this}", "{Shop.Customer}")
                .Replace("$CALLSTACK", "Shop.dll!Shop.Customer.Name.set(string value)\r\nShop.dll!Shop.Program.Main()") + "\r\n";

            Assert.True(printed.IsTracepointMessage());
            Assert.True(DebuggerExpressionGenerator.TryParse(printed, out int revision, out string body, out string[] callStack));
            Assert.Equal(12, revision);
            Assert.Equal("Name was set to \"Bob\" on {Shop.Customer}", body);
            Assert.Equal(new[] { "Shop.dll!Shop.Customer.Name.set(string value)", "Shop.dll!Shop.Program.Main()" }, callStack);
        }

        [Fact]
        public void MessageWithALineBreakIsReadWhole()
        {
            string printed = DebuggerExpressionGenerator.GetExpression(3, "two\nlines {x}").Replace("{x}", "4")
                .Replace("$CALLSTACK", "Shop.dll!Shop.Program.Main()");

            Assert.True(DebuggerExpressionGenerator.TryParse(printed, out _, out string body, out string[] callStack));
            Assert.Equal("two\nlines 4", body);
            Assert.Equal(new[] { "Shop.dll!Shop.Program.Main()" }, callStack);
        }

        [Theory]
        [InlineData("The thread 0x1a2b has exited with code 0 (0x0).\r\n")]
        [InlineData("[SolvaVex tracepoint x] not a revision")]
        public void OtherDebuggerMessagesAreNotTracepointMessages(string message)
        {
            Assert.False(message.IsTracepointMessage());
            Assert.Equal(message, DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(message));
        }
    }
}

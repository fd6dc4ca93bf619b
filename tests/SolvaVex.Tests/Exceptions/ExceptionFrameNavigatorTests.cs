using System.Collections.Generic;
using DebuggerShared.Visualizer.Exceptions;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using Xunit;

namespace SolvaVex.Tests.Exceptions
{
    public class ExceptionFrameNavigatorTests
    {
        private class RecordingHandler : ICommandHandler<NavigateToFileCommand>
        {
            public List<NavigateToFileCommand> Handled { get; } = new List<NavigateToFileCommand>();

            public void Handle(NavigateToFileCommand command)
            {
                Handled.Add(command);
            }
        }

        [Fact]
        public void AFrameWithSourceOpensItsFileAtItsLineAndOneWithoutStays()
        {
            var handler = new RecordingHandler();
            var navigator = new ExceptionFrameNavigator(handler);

            navigator.NavigateToFrame(new StackTraceElement(@"   at Shop.Order.Place() in C:\src\Shop\Order.cs:line 12"));
            navigator.NavigateToFrame(new StackTraceElement("   at System.String.Concat(String a, String b)"));

            var command = Assert.Single(handler.Handled);
            Assert.Equal(@"C:\src\Shop\Order.cs", command.FileName);
            Assert.Equal(12, command.LineNumber);
        }
    }
}

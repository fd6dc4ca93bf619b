using DebuggerShared;
using DebuggerShared.Services.Exceptions;
using SolvaVex.Tests.Commands;
using Xunit;

namespace SolvaVex.Tests.Exceptions
{
    public class ExceptionModelTests
    {
        private static DebugValueTests.Property Member(string name, string type, string value, params DebugValueTests.Property[] members) =>
            new DebugValueTests.Property(name, "$exception." + name, type, value, members);

        [Fact]
        public void TheExceptionTrailIsReadFromTheDebuggerValueDownToTheInnermostException()
        {
            var exception = new DebugValue(new DebugValueTests.Property("$exception", "$exception", "System.Exception {System.InvalidOperationException}", "{\"Sequence contains no elements\"}",
                Member("Message", "string", "\"Sequence contains no elements\""),
                Member("StackTrace", "string", "\"   at Shop.Orders.First() in C:\\\\src\\\\Orders.cs:line 12\\r\\n   at Shop.Program.Main()\""),
                Member("InnerException", "System.Exception {System.ArgumentNullException}", "{\"Value cannot be null.\"}",
                    Member("Message", "string", "\"Value cannot be null.\""),
                    Member("StackTrace", "string", "null"),
                    Member("InnerException", "System.Exception", "null"))), false);

            Assert.True(ExceptionModel.TryCreateExceptionModel(exception, out ExceptionModel model, out string error));
            Assert.Null(error);
            Assert.Equal("System.InvalidOperationException", model.ExceptionFullName);
            Assert.Equal("InvalidOperationException", model.ExceptionShortName);
            Assert.Equal("Sequence contains no elements", model.ExceptionMessage);
            Assert.Equal(2, model.CallStack.Count);
            Assert.Equal("First", model.CallStack[0].MethodOrPropertyName);
            Assert.Equal(12, model.CallStack[0].LineNumber);
            Assert.Equal("System.ArgumentNullException", model.InnerException.ExceptionFullName);
            Assert.Empty(model.InnerException.CallStack);
            Assert.Null(model.InnerException.InnerException);

            var notAnException = new DebugValue(new DebugValueTests.Property("order", "order", "Shop.Order", "{Shop.Order}", Member("Id", "int", "42")), false);
            Assert.False(ExceptionModel.TryCreateExceptionModel(notAnException, out model, out error));
            Assert.Null(model);
            Assert.Contains("no Message", error);
        }
    }
}

using System;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using EnvDTE90a;
using Moq;
using SolvaVex.DebuggerSharedPro.Services;
using Xunit;

namespace SolvaVex.Tests.Breakpoints
{
    public class BreakpointTagTests
    {
        [Fact]
        public void SetterBreakpointStateRoundTripsThroughTheTag()
        {
            var identifier = new BreakpointIdentifier("SolvaVexBreakpoint", Guid.NewGuid());
            var data = new SetterBreakpointAdditionalData
            {
                ClassName = "Customer",
                FullyQualifiedClassName = "Shop.Customer",
                PropertyName = "Name",
                CanHaveObjectId = true,
                ObjectId = "$1",
                BreakpointTargetType = BreakpointTargetType.ObjectInstance,
                UserDefinedCondition = "value == null",
                RemoveOnEnterDesignMode = true
            };

            string tag = BreakpointTagHelper.ToString(identifier, data);

            Assert.True(BreakpointTagHelper.TryParse(tag, out var readIdentifier, out var readData));
            Assert.Equal(identifier, readIdentifier);
            var setter = Assert.IsType<SetterBreakpointAdditionalData>(readData);
            Assert.Equal(BreakpointInfoKind.Setter, setter.BreakpointKind);
            Assert.Equal("Shop.Customer", setter.FullyQualifiedClassName);
            Assert.Equal("Name", setter.PropertyName);
            Assert.Equal("$1", setter.ObjectId);
            Assert.True(setter.CanHaveObjectId);
            Assert.Equal(BreakpointTargetType.ObjectInstance, setter.BreakpointTargetType);
            Assert.Equal("value == null", setter.UserDefinedCondition);
            Assert.True(setter.RemoveOnEnterDesignMode);
        }

        [Fact]
        public void TracepointStateRoundTripsThroughTheTag()
        {
            var identifier = new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid());
            var data = new TracepointAdditionalData { RevisionNumber = 7, BreakpointKind = BreakpointInfoKind.WithinConditionalStatement };

            Assert.True(BreakpointTagHelper.TryParse(BreakpointTagHelper.ToString(identifier, data), out var readIdentifier, out var readData));

            Assert.Equal(identifier, readIdentifier);
            var tracepoint = Assert.IsType<TracepointAdditionalData>(readData);
            Assert.Equal(7, tracepoint.RevisionNumber);
            Assert.Equal(BreakpointInfoKind.WithinConditionalStatement, tracepoint.BreakpointKind);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("a tag the user wrote")]
        [InlineData("SolvaVexPrefix{\"Identifier\":{\"Marker\":\"SolvaVexBreakpoint\",\"Guid\":\"6f9619ff-8b86-d011-b42d-00cf4fc964ff\"},\"AdditionalData\":{\"$type\":\"System.IO.FileInfo, mscorlib\",\"fileName\":\"x\"}}")]
        public void TagNotWrittenBySolvaVexIsNotRead(string tag)
        {
            Assert.False(BreakpointTagHelper.TryParse(tag, out var identifier, out var data));
            Assert.Null(identifier);
            Assert.Null(data);
        }

        [Fact]
        public void DebuggerBreakpointIsReadWithItsLocationAndState()
        {
            var identifier = new BreakpointIdentifier("SolvaVexBreakpoint", Guid.NewGuid());
            var breakpoint = new Mock<Breakpoint3>();
            breakpoint.SetupGet(b => b.Tag).Returns(BreakpointTagHelper.ToString(identifier, new ConditionalBreakpointAdditionalData { UserDefinedCondition = "i > 3" }));
            breakpoint.SetupGet(b => b.LocationType).Returns(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile);
            breakpoint.SetupGet(b => b.File).Returns(@"C:\src\Program.cs");
            breakpoint.SetupGet(b => b.FileLine).Returns(12);
            breakpoint.SetupGet(b => b.FileColumn).Returns(9);
            breakpoint.SetupGet(b => b.Condition).Returns("(i > 3)");
            breakpoint.SetupGet(b => b.Enabled).Returns(true);
            breakpoint.SetupGet(b => b.BreakWhenHit).Returns(true);

            DebuggerBreakpointInfo info = BreakpointInfoHelper.FromBreakpoint3(breakpoint.Object);

            Assert.Equal(identifier, info.Identifier);
            Assert.Equal(new FileBreakpointLocation(@"C:\src\Program.cs", 12, 9), info.Location);
            Assert.Equal("i > 3", Assert.IsType<ConditionalBreakpointAdditionalData>(info.AdditionalData).UserDefinedCondition);
            Assert.Equal("(i > 3)", info.Condition);
            Assert.True(info.Enabled);
            Assert.True(info.BreakWhenHit);
        }

        [Fact]
        public void DebuggerBreakpointWithoutSolvaVexTagIsRefused()
        {
            var breakpoint = new Mock<Breakpoint3>();
            breakpoint.SetupGet(b => b.Tag).Returns("");

            Assert.Throws<FormatException>(() => BreakpointInfoHelper.FromBreakpoint3(breakpoint.Object));
        }
    }
}

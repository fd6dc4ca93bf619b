using System;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using EnvDTE;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger.Interop;
using Moq;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.ForEach;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Tests.Breakpoints;
using Xunit;

namespace SolvaVex.Tests.ForEach
{
    [Collection("Visual Studio services")]
    public class SkipToIterationControllerTests
    {
        private const string File = @"C:\src\Finder.cs";
        private const string Source = @"class Finder
{
    int Find(int[] items)
    {
        foreach (var item in items)
        {
            if (item < 0) return item;
            System.Console.WriteLine(item); while (item > 9) break; // leaves the while, not the foreach
        }
        return 0;
    }
}";

        private readonly FakeVisualStudio _visualStudio = new FakeVisualStudio();
        private readonly SyntaxTree _tree = CSharpSyntaxTree.ParseText(Source, path: File);

        private void Break(DebuggerPosition position, Mock<IStackFrameDocumentInfoProviderSpecific> documents)
        {
            documents.Setup(d => d.GetDocumentInfo(It.IsAny<IDebugStackFrame2>()))
                .Returns(new StackFrameDocumentInfo(null, File, position, position, File, Source));
            var reason = dbgEventReason.dbgEventReasonBreakpoint;
            var action = dbgExecutionAction.dbgExecutionActionDefault;
            Mock.Get(_visualStudio.Dte.Object.Events.DebuggerEvents).Raise(e => e.OnEnterBreakMode += null, reason, action);
        }

        [Fact]
        public void SkippingRunsToTheIterationByAHitCountOnTheLoopBodyAndStopsAtALoopExitThenRestoresTheUserBreakpoints()
        {
            VisualStudioServices.Initialize(_visualStudio);
            _visualStudio.PlainDebugger.SetupGet(d => d.CurrentProcess).Returns(Mock.Of<Process>(p => p.ProcessID == 12));
            _visualStudio.PlainDebugger.SetupGet(d => d.CurrentThread).Returns(Mock.Of<Thread>(t => t.ID == 7));
            Breakpoint3 userBreakpoint = _visualStudio.Breakpoints.Create(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile, File, 10, 9, "");
            var roslyn = new Mock<IRoslynServices>();
            roslyn.Setup(r => r.ParseCodeFromFile(File)).Returns(_tree);
            var documents = new Mock<IStackFrameDocumentInfoProviderSpecific>();
            var debugController = new DebugController(Mock.Of<ICurrentStackFrameFinder>(), documents.Object, roslyn.Object);
            debugController.Start();
            var service = new BreakpointsService(new BreakpointLocator(new Mock<IWorkspaceProviderSpecific>().Object), new BufferChangedListener(), null);
            var manager = new BreakpointsManager(roslyn.Object, service, new BreakpointOnPropertyHelper(new SymbolFinder(), new ExpressionEvaluationCache()));
            service.Start();
            var controller = new SkipToIterationController(debugController, manager, service);

            // Stopped in the loop body of the second item (index 1)
            Break(new DebuggerPosition(7, 13), documents);
            var loop = _tree.GetRoot().DescendantNodes().OfType<ForEachStatementSyntax>().Single();
            var data = new ForeachStatementData(null, loop, File) { CurrentIteration = 1 };
            Assert.False(controller.CanSkipToIteration(data, 1));
            Assert.Throws<InvalidOperationException>(() => controller.SkipToIteration(data, 1));

            controller.SkipToIteration(data, 4);

            Assert.False(userBreakpoint.Enabled);
            var added = _visualStudio.Breakpoints.Cast<Breakpoint3>().Where(b => b != userBreakpoint).ToList();
            Assert.Equal(2, manager.Items.Count());
            var skip = added.Single(b => b.HitCountType == dbgHitCountType.dbgHitCountTypeEqual);
            Assert.Equal(3, skip.HitCountTarget);
            Assert.Equal("ThreadId = 7", skip.FilterBy);
            Assert.Equal(6, skip.FileLine);
            var exit = added.Single(b => b != skip);
            Assert.Equal(7, exit.FileLine);
            Assert.Equal(dbgHitCountType.dbgHitCountTypeNone, exit.HitCountType);
            _visualStudio.Debugger.Verify(d => d.Go(false));

            // The debugger stopped again: the skip is over
            Break(new DebuggerPosition(6, 9), documents);
            Assert.True(userBreakpoint.Enabled);
            Assert.Empty(manager.Items);
            Assert.Same(userBreakpoint, _visualStudio.Breakpoints.Single());
        }

        [Fact]
        public void ALoopThatCanLeaveByGotoOrYieldCannotBeSkippedThrough()
        {
            var tree = CSharpSyntaxTree.ParseText(@"class C { System.Collections.Generic.IEnumerable<int> M(int[] a) {
                foreach (var x in a) { if (x > 1) yield return x; }
                foreach (var y in a) { System.Func<int> f = () => { foreach (var z in a) { } return y; }; } } }");
            var loops = tree.GetRoot().DescendantNodes().OfType<ForEachStatementSyntax>().ToList();
            var controller = new SkipToIterationController(null, null, null);

            Assert.False(controller.CanSkipToIteration(new ForeachStatementData(null, loops[0], "c.cs"), 2));
            Assert.True(controller.CanSkipToIteration(new ForeachStatementData(null, loops[1], "c.cs"), 2));
            Assert.False(controller.CanSkipToIteration(new ForeachStatementData(null, loops[1], "c.cs") { TotalIterations = 1 }, 2));
        }
    }
}

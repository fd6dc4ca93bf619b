using System.Linq;
using System.Threading;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.VisualStudio.Debugger.Interop;
using Moq;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.StatementVisualization;
using SolvaVex.Tests.Breakpoints;
using Xunit;
using static SolvaVex.Tests.StatementVisualization.StatementVisualizationTests;

namespace SolvaVex.Tests.StatementVisualization
{
    [Collection("Visual Studio services")]
    public class StatementValuesControllerTests
    {
        private const string File = @"C:\src\Cart.cs";
        private const string Source = @"class Cart
{
    int _count;
    bool Full(int extra)
    {
        var full = _count + extra > 3;
        return full;
    }
}";

        [Fact]
        public void AFieldTheStatementReadsHasTheValueTheDebuggerGivesForItInTheFrame()
        {
            var visualStudio = new FakeVisualStudio();
            VisualStudioServices.Initialize(visualStudio);
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentProcess).Returns(Mock.Of<Process>());
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentThread).Returns(Mock.Of<EnvDTE.Thread>());
            visualStudio.Debugger.SetupGet(d => d.CurrentMode).Returns(dbgDebugMode.dbgBreakMode);
            visualStudio.Debugger.SetupGet(d => d.CurrentStackFrame)
                .Returns(Mock.Of<StackFrame>(f => f.Locals == Collection() && f.Arguments == Collection(Debugged("extra", "int", "2"))));
            visualStudio.Debugger.Setup(d => d.GetExpression("_count", true, It.IsAny<int>())).Returns(Debugged("_count", "int", "3"));
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source, path: File);
            var roslyn = new Mock<IRoslynServices>();
            roslyn.Setup(r => r.ParseCodeFromFile(File)).Returns(tree);
            roslyn.Setup(r => r.GetSemanticModel(tree)).Returns(CSharpCompilation.Create("Cart", new[] { tree },
                new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree));
            var position = new DebuggerPosition(6, 9);
            var documents = Mock.Of<IStackFrameDocumentInfoProviderSpecific>(d =>
                d.GetDocumentInfo(It.IsAny<IDebugStackFrame2>()) == new StackFrameDocumentInfo(null, File, position, position, File, Source));
            var debugController = new DebugController(Mock.Of<ICurrentStackFrameFinder>(), documents, roslyn.Object);
            debugController.Start();
            Mock.Get(visualStudio.Dte.Object.Events.DebuggerEvents).Raise(e => e.OnEnterBreakMode += null,
                dbgEventReason.dbgEventReasonBreakpoint, dbgExecutionAction.dbgExecutionActionDefault);

            StatementVisualizationResult result = new SimplifyStatementValuesController(debugController,
                new BreakStateAllowedSideEffectsMethodRepository(debugController)).GetCurrentStatementValues(CancellationToken.None);

            string ValueOf(string expression) => result.ExpressionValues.Single(ev => ev.Expression.ToString() == expression).Value.ToString();
            Assert.Equal("_count = 3", ValueOf("_count"));
            Assert.Equal("5", ValueOf("_count + extra"));
            Assert.Equal("true", ValueOf("_count + extra > 3"));
        }
    }
}

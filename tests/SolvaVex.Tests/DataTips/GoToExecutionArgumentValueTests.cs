using System.Linq;
using DebuggerShared.Services;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger.Interop;
using Moq;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Tests.Breakpoints;
using Xunit;

namespace SolvaVex.Tests.DataTips
{
    [Collection("Visual Studio services")]
    public class GoToExecutionArgumentValueTests
    {
        private const string File = @"C:\src\Shop.cs";
        private const string Source = @"class Shop
{
    int Price(int count, int unit = 5) { return count * unit; }
    int Sell(int[] items)
    {
        var total = Price(items.Length * 2);
        return total;
    }
}";

        [Fact]
        public void TheParametersOfTheMethodTheCurrentStatementCallsShowTheValuesTheCallPasses()
        {
            var visualStudio = new FakeVisualStudio();
            VisualStudioServices.Initialize(visualStudio);
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentProcess).Returns(Mock.Of<Process>(p => p.ProcessID == 12));
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentThread).Returns(Mock.Of<Thread>(t => t.ID == 7));
            visualStudio.Debugger.SetupGet(d => d.CurrentMode).Returns(dbgDebugMode.dbgBreakMode);
            visualStudio.Debugger.SetupGet(d => d.CurrentStackFrame).Returns(Mock.Of<StackFrame>());
            visualStudio.PlainDebugger.Setup(d => d.GetExpression(It.IsAny<string>(), true, It.IsAny<int>()))
                .Returns((string text, bool _, int __) => Mock.Of<Expression>(e => e.Name == text && e.Value == "6" && e.IsValidValue));
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source, path: File);
            var compilation = CSharpCompilation.Create("Shop", new[] { tree }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
            var roslyn = new Mock<IRoslynServices>();
            roslyn.Setup(r => r.ParseCodeFromFile(File)).Returns(tree);
            roslyn.Setup(r => r.GetSemanticModel(tree)).Returns(compilation.GetSemanticModel(tree));
            var documents = new Mock<IStackFrameDocumentInfoProviderSpecific>();
            var position = new DebuggerPosition(6, 9);
            documents.Setup(d => d.GetDocumentInfo(It.IsAny<IDebugStackFrame2>()))
                .Returns(new StackFrameDocumentInfo(null, File, position, position, File, Source));
            var debugController = new DebugController(Mock.Of<ICurrentStackFrameFinder>(), documents.Object, roslyn.Object);
            debugController.Start();
            Mock.Get(visualStudio.Dte.Object.Events.DebuggerEvents).Raise(e => e.OnEnterBreakMode += null,
                dbgEventReason.dbgEventReasonBreakpoint, dbgExecutionAction.dbgExecutionActionDefault);
            var argumentValues = new GoToExecutionArgumentValueObtainer(debugController);
            var dataTips = new PredictDataTipInfoObtainer(argumentValues);
            ParameterSyntax Parameter(string name) => tree.GetRoot().DescendantNodes().OfType<ParameterSyntax>().Single(p => p.Identifier.ValueText == name);
            PredictDataTipInfoObtainer.EvaluateSource SourceOfDataTipOver(string name) =>
                dataTips.GetSpanAndEvaluation(null, tree, Parameter(name).Identifier, null).evaluateSource;

            // Price is called by the statement the debugger stands on: its parameters show what the call passes.
            Assert.Equal(PredictDataTipInfoObtainer.EvaluateSource.GoToExecutionArgument, SourceOfDataTipOver("count"));
            var count = argumentValues.ObtainValue(Parameter("count"));
            Assert.Equal("items.Length * 2", count.Expression.ToString());
            Assert.Equal("count", count.Value.DisplayName);
            // A parameter the call leaves out has its default value.
            Assert.Equal("5", argumentValues.ObtainValue(Parameter("unit")).Expression.ToString());
            // Sell is the method the debugger is in, not one it goes to: its parameter is evaluated by name.
            Assert.Equal(PredictDataTipInfoObtainer.EvaluateSource.EvaluateText, SourceOfDataTipOver("items"));
        }
    }
}

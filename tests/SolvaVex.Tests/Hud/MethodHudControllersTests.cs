using System;
using System.Linq;
using System.Windows.Threading;
using DebuggerShared.Hud;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Debugger.Interop;
using Moq;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion;
using SolvaVex.DebuggerSharedPro.Visualizer.Controller;
using SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Tests.Breakpoints;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    [Collection("Visual Studio services")]
    public class MethodHudControllersTests
    {
        private const string File = @"C:\src\Tree.cs";
        private const string Source = @"class Tree
{
    Tree Left;
    int Depth()
    {
        return Left == null ? 1 : 1 + Left.Depth();
    }
}";

        // The visualizations draw into the open editors of the target's file only: with none open, nothing of WPF is made.
        private class PredictBar : PredictEndOfMethodVisualization
        {
            public PredictBar(OpenTextViewCollection views) : base(views, null, null) { }
        }

        private class RecursionAnnotation : RecursionVisualization
        {
            public RecursionAnnotation(OpenTextViewCollection views) : base(views, null, null) { }
        }

        [Fact]
        public void AtABreakThePredictBarStandsByTheMethodsEndAndTheRecursionAnnotationByTheMethod()
        {
            var visualStudio = new FakeVisualStudio();
            VisualStudioServices.Initialize(visualStudio);
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentProcess).Returns(Mock.Of<Process>());
            visualStudio.PlainDebugger.SetupGet(d => d.CurrentThread).Returns(Mock.Of<EnvDTE.Thread>());
            SyntaxTree tree = CSharpSyntaxTree.ParseText(Source, path: File);
            var roslyn = new Mock<IRoslynServices>();
            roslyn.Setup(r => r.ParseCodeFromFile(File)).Returns(tree);
            roslyn.Setup(r => r.GetSemanticModel(tree)).Returns(CSharpCompilation.Create("Tree", new[] { tree }).GetSemanticModel(tree));
            var position = new DebuggerPosition(6, 9);
            var documents = Mock.Of<IStackFrameDocumentInfoProviderSpecific>(d =>
                d.GetDocumentInfo(It.IsAny<IDebugStackFrame2>()) == new StackFrameDocumentInfo(null, File, position, position, File, Source));
            var debugController = new DebugController(Mock.Of<ICurrentStackFrameFinder>(), documents, roslyn.Object);
            debugController.Start();
            var views = new OpenTextViewCollection();
            var coordinator = new VisualizationCoordinator(null);
            var coordinators = new VisualizationCoordinatorFactory(new Lazy<IVisualizationCoordinator>(() => coordinator));
            var runner = new DelayedDispatcherActionRunner();
            var predict = new PredictEndOfMethodController(views, debugController, runner, new PredictBar(views), coordinators, null);
            var recursion = new RecursionHudController(views, debugController, runner, new RecursionAnnotation(views), coordinators, null);
            new VisualizationManager(debugController, views, coordinator, new IVisualizationController[] { predict, recursion }).Start();

            Mock.Get(visualStudio.Dte.Object.Events.DebuggerEvents).Raise(e => e.OnEnterBreakMode += null,
                dbgEventReason.dbgEventReasonBreakpoint, dbgExecutionAction.dbgExecutionActionDefault);
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);

            MethodDeclarationSyntax method = tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single();
            Assert.Equal(method.Body.CloseBraceToken, predict.Targets.Single().SyntaxNodeOrToken);
            Assert.Equal(method, recursion.Targets.Single().SyntaxNodeOrToken);
        }
    }
}

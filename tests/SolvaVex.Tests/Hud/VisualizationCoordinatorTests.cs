using System;
using System.Linq;
using System.Runtime.Serialization;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Hud.Implementation.Simplify.Interline;
using DebuggerShared.Hud.Implementation.Simplify.Joystick;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.PostException;
using SolvaVex.DebuggerSharedPro.Visualizer.Controller;
using Xunit;

namespace SolvaVex.Tests.Hud
{
    public class VisualizationCoordinatorTests
    {
        [Fact]
        public void AHudThatDependsOnAnotherStaysOffTheCodeTheOtherShowsUntilItsMarkIsDisposed()
        {
            // the controllers are only told apart by their type here: none is called
            var coordinator = new VisualizationCoordinator(null);
            coordinator.Initialize(new[]
            {
                typeof(FluentExceptionHudController), typeof(SimplifyInterlineController), typeof(PostExceptionHudController),
                typeof(FluentExpressionPartController), typeof(SimplifyJoystickController), typeof(ExceptionPrecognitionHudController),
                typeof(ExceptionPrecognitionClassifierHudController)
            }.Select(type => (IVisualizationController)FormatterServices.GetUninitializedObject(type)));
            SyntaxNode root = CSharpSyntaxTree.ParseText("class C { int M(int a, int b) { return a / b + b; } }").GetRoot();
            var division = root.DescendantNodes().OfType<BinaryExpressionSyntax>().Single(n => n.IsKind(SyntaxKind.DivideExpression));
            SyntaxNode lastB = root.DescendantNodes().OfType<IdentifierNameSyntax>().Last();

            IDisposable mark = coordinator.MarkAsVisualized(typeof(FluentExceptionHudController), division);

            Assert.False(coordinator.CanVisualize(typeof(SimplifyInterlineController), division.Left));
            Assert.True(coordinator.CanVisualize(typeof(SimplifyInterlineController), lastB));
            Assert.True(coordinator.CanVisualize(typeof(PostExceptionHudController), division.Left));
            mark.Dispose();
            Assert.True(coordinator.CanVisualize(typeof(SimplifyInterlineController), division.Left));
        }
    }
}

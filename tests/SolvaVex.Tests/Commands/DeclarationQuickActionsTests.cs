using System.Linq;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration;
using Xunit;

namespace SolvaVex.Tests.Commands
{
    public class DeclarationQuickActionsTests
    {
        [Fact]
        public void ClassBreakpointActionsAreNotOfferedOnAMethod()
        {
            var method = CSharpSyntaxTree.ParseText("class Shop { void Sell() { } }").GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single();
            var context = new DeclarationContextData(SolvaVexContext.None, method, "Sell", "/src/Shop.cs", null);

            Assert.False(new AddBreakpointToEveryMethodDeclarationMenuItemBuilder(new AddBreakpointToEveryMethodDeclarationCommand()).Build(context).IsVisible);
            Assert.False(new RemoveAllBreakpointsInClassDeclarationMenuItemBuilder(new RemoveAllBreakpointsInClassDeclarationCommand()).Build(context).IsVisible);
        }
    }
}

using System.IO;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace SolvaVex.Tests.Commands
{
    public class BreakParseDataTests
    {
        private const string Source = @"namespace Shop
{
    public class Tree
    {
        public Tree Left;
        public int Count() => 1 + (Left == null ? 0 : Left.Count());

        public int Depth(int n)
        {
            if (n == 0) return 0;
            return 1 + Depth(n - 1);
        }

        public int Size() { return Left?.Size() ?? 0; }
    }
}";

        private class Workspace : IWorkspaceProviderSpecific
        {
            public Workspace(Microsoft.CodeAnalysis.Workspace workspace)
            {
                Current = workspace;
            }

            public Microsoft.CodeAnalysis.Workspace Current { get; }
            public Microsoft.CodeAnalysis.Workspace GetWorkspace() => Current;
            public SolvaVexDebuggerMode SolvaVexDebuggerMode => SolvaVexDebuggerMode.VisualStudio;
        }

        private static IRoslynServices RoslynOver(string filePath, string text)
        {
            var workspace = new AdhocWorkspace();
            Project project = workspace.AddProject("Shop", LanguageNames.CSharp)
                .AddMetadataReference(MetadataReference.CreateFromFile(typeof(object).Assembly.Location));
            workspace.TryApplyChanges(project.AddDocument("Tree.cs", SourceText.From(text), filePath: filePath).Project.Solution);
            return new RoslynServices(new Workspace(workspace));
        }

        [Fact]
        public void TheBrokenMethodAndItsRecursiveCallsAreFoundInTheSolutionsCode()
        {
            // The solution's unsaved text is what is parsed, not the file on disk.
            string path = Path.Combine(Path.GetTempPath(), "SolvaVex-never-written", "Tree.cs");
            IRoslynServices roslyn = RoslynOver(path, Source);
            SyntaxTree tree = roslyn.ParseCodeFromFile(path);

            var atDepth = new DebuggerBreakParseData(path, tree, roslyn.GetSemanticModel(tree), new DebuggerPosition(11, 13));
            var method = Assert.IsType<MethodDeclarationSyntax>(atDepth.DebuggedCodeContext);
            Assert.Equal("Depth", method.Identifier.Text);
            Assert.Equal("Depth(n - 1)", atDepth.SemanticModel.GetRecursiveCallInvocations(method).Single().ToString());

            var atSize = new DebuggerBreakParseData(path, tree, roslyn.GetSemanticModel(tree), new DebuggerPosition(14, 29));
            Assert.Equal(".Size()", atSize.SemanticModel.GetRecursiveCallInvocations((MethodDeclarationSyntax)atSize.DebuggedCodeContext).Single().ToString());

            // An expression-bodied method is its own context.
            var atCount = new DebuggerBreakParseData(path, tree, roslyn.GetSemanticModel(tree), new DebuggerPosition(6, 32));
            Assert.Equal("Left.Count()", atCount.SemanticModel.GetRecursiveCallInvocations((MethodDeclarationSyntax)atCount.DebuggedCodeContext).Single().ToString());
            Assert.Equal("Shop.Tree", roslyn.GetTypeSymbolByMetadataName("Shop.Tree").ToDisplayString());
            Assert.Null(roslyn.GetTypeSymbolByMetadataName("Shop.Forest"));
        }
    }
}

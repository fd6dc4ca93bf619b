using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary><see cref="IRoslynServices"/> over the workspace of the host (Visual Studio's workspace).</summary>
    [Export(typeof(IRoslynServices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RoslynServices : IRoslynServices
    {
        private readonly IWorkspaceProviderSpecific _workspaceProvider;

        [ImportingConstructor]
        public RoslynServices(IWorkspaceProviderSpecific workspaceProvider)
        {
            _workspaceProvider = workspaceProvider;
        }

        private Solution Solution => _workspaceProvider.GetWorkspace().CurrentSolution;

        public SyntaxTree ParseCodeFromFile(string filePath)
        {
            Document document = FindDocument(filePath);
            if (document != null && document.TryGetSyntaxTree(out SyntaxTree tree))
            {
                return tree;
            }
            return document?.GetSyntaxTreeAsync().Result ?? CSharpSyntaxTree.ParseText(File.ReadAllText(filePath), path: filePath);
        }

        public SemanticModel GetSemanticModel(string filePath) => GetSemanticModel(ParseCodeFromFile(filePath));

        public SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
        {
            Document document = FindDocument(syntaxTree.FilePath);
            Compilation compilation = document?.Project.GetCompilationAsync().Result;
            if (compilation == null)
            {
                // A file of no project of the solution: bound on its own, against the runtime's core library.
                compilation = CSharpCompilation.Create("SolvaVex.LooseFile", new[] { syntaxTree },
                    new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
                return compilation.GetSemanticModel(syntaxTree);
            }
            SyntaxTree projectTree = compilation.SyntaxTrees.FirstOrDefault(t => SamePath(t.FilePath, syntaxTree.FilePath));
            if (projectTree != syntaxTree)
            {
                compilation = projectTree != null ? compilation.ReplaceSyntaxTree(projectTree, syntaxTree) : compilation.AddSyntaxTrees(syntaxTree);
            }
            return compilation.GetSemanticModel(syntaxTree);
        }

        public INamedTypeSymbol GetTypeSymbolByMetadataName(string metadataName)
        {
            return Solution.Projects
                .Select(p => p.GetCompilationAsync().Result?.GetTypeByMetadataName(metadataName))
                .FirstOrDefault(t => t != null);
        }

        private Document FindDocument(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            return Solution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => SamePath(d.FilePath, filePath));
        }

        private static bool SamePath(string left, string right)
        {
            return left != null && right != null && string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
        }
    }
}

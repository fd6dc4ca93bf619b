using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>Roslyn's view of the code being debugged: the solution's syntax trees, semantic models and types.</summary>
    public interface IRoslynServices
    {
        /// <summary>The host's workspace: the solution being debugged.</summary>
        Workspace Workspace { get; }

        /// <summary>The syntax tree of a source file, as the solution holds it (with unsaved edits), else as it is on disk.</summary>
        SyntaxTree ParseCodeFromFile(string filePath);

        /// <summary>The semantic model of a syntax tree, bound in the compilation of the project that holds its file.</summary>
        SemanticModel GetSemanticModel(SyntaxTree syntaxTree);

        /// <summary>The semantic model of a source file's syntax tree (see <see cref="ParseCodeFromFile"/>).</summary>
        SemanticModel GetSemanticModel(string filePath);

        /// <summary>The type of that metadata name in any project's compilation; null where none has it.</summary>
        INamedTypeSymbol GetTypeSymbolByMetadataName(string metadataName);

        /// <summary>Takes an expression of a method's body out into a new method of its type (as the editor's "Extract Method" does).</summary>
        ExtractMethodResult ExtractMethod(SyntaxNode expression);
    }
}

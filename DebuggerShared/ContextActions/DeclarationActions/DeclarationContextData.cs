using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.ContextActions.DeclarationActions
{
    /// <summary>The context of a quick action on a declaration (a class, method or property) in a source file.</summary>
    public class DeclarationContextData : ContextData
    {
        public DeclarationContextData(SolvaVexContext solvaVexContext, SyntaxNode declaration, string name, string documentFullPath, INamedTypeSymbol containingType)
            : base(solvaVexContext)
        {
            Declaration = declaration;
            Name = name;
            DocumentFullPath = documentFullPath;
            ContainingType = containingType;
        }

        public SyntaxNode Declaration { get; }

        public string Name { get; }

        public string DocumentFullPath { get; }

        /// <summary>The type that declares it (the type itself for a type declaration).</summary>
        public INamedTypeSymbol ContainingType { get; }
    }
}

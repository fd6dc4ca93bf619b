using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Roslyn;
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

        public Workspace Workspace => _workspaceProvider.GetWorkspace();

        private Solution Solution => Workspace.CurrentSolution;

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

        public ExtractMethodResult ExtractMethod(SyntaxNode expression)
        {
            var expressionSyntax = expression as ExpressionSyntax ?? ((ExpressionStatementSyntax)expression).Expression;
            SemanticModel model = GetSemanticModel(expression.SyntaxTree);
            DataFlowAnalysis dataFlow = model.AnalyzeDataFlow(expressionSyntax);
            // The variables the expression reads or writes that are declared outside it ('this' is left to the caller).
            var variables = dataFlow.ReadInside.Union(dataFlow.WrittenInside).Except(dataFlow.VariablesDeclared)
                .Where(v => !(v is IParameterSymbol parameter && parameter.IsThis))
                .ToList();

            ISymbol enclosing = model.GetEnclosingSymbol(expressionSyntax.SpanStart);
            while (enclosing is IMethodSymbol lambda && lambda.MethodKind == MethodKind.AnonymousFunction)
            {
                enclosing = lambda.ContainingSymbol;
            }
            var enclosingMethod = enclosing as IMethodSymbol;
            ITypeSymbol type = model.GetTypeInfo(expressionSyntax).Type;
            TypeSyntax returnType = type == null || type.TypeKind == TypeKind.Error || type.IsAnonymousType
                ? SyntaxFactory.ParseTypeName("object")
                : SyntaxFactory.ParseTypeName(type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat));

            const string methodName = "NewMethod";
            var modifiers = SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PrivateKeyword));
            if (enclosing == null || enclosing.IsStatic)
            {
                modifiers = modifiers.Add(SyntaxFactory.Token(SyntaxKind.StaticKeyword));
            }
            var parameters = variables.Select(v => SyntaxFactory.Parameter(SyntaxFactory.Identifier(v.Name))
                .WithType(SyntaxFactory.ParseTypeName(GetVariableType(v).ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat))));
            MethodDeclarationSyntax method = SyntaxFactory.MethodDeclaration(returnType, methodName)
                .WithModifiers(modifiers)
                .WithParameterList(SyntaxFactory.ParameterList(SyntaxFactory.SeparatedList(parameters)))
                .WithBody(SyntaxFactory.Block(type != null && type.SpecialType == SpecialType.System_Void
                    ? (StatementSyntax)SyntaxFactory.ExpressionStatement(expressionSyntax.WithoutTrivia())
                    : SyntaxFactory.ReturnStatement(expressionSyntax.WithoutTrivia())));
            ExpressionSyntax methodReference = SyntaxFactory.IdentifierName(methodName);
            if (enclosingMethod != null && enclosingMethod.TypeParameters.Length > 0)
            {
                var typeParameters = enclosingMethod.TypeParameters.Select(t => SyntaxFactory.TypeParameter(t.Name)).ToList();
                method = method.WithTypeParameterList(SyntaxFactory.TypeParameterList(SyntaxFactory.SeparatedList(typeParameters)));
                methodReference = SyntaxFactory.GenericName(SyntaxFactory.Identifier(methodName), SyntaxFactory.TypeArgumentList(
                    SyntaxFactory.SeparatedList(typeParameters.Select(t => (TypeSyntax)SyntaxFactory.IdentifierName(t.Identifier)))));
            }
            InvocationExpressionSyntax invocation = SyntaxFactory.InvocationExpression(methodReference, SyntaxFactory.ArgumentList(
                SyntaxFactory.SeparatedList(variables.Select(v => SyntaxFactory.Argument(SyntaxFactory.IdentifierName(v.Name))))));
            return new ExtractMethodResult(method.NormalizeWhitespace(), invocation);
        }

        private static ITypeSymbol GetVariableType(ISymbol variable)
        {
            switch (variable)
            {
                case ILocalSymbol local: return local.Type;
                case IParameterSymbol parameter: return parameter.Type;
                case IRangeVariableSymbol _: throw new InvalidOperationException("A query's range variable cannot be taken out of its query: " + variable.Name);
                default: throw new InvalidOperationException("Not a variable: " + variable);
            }
        }

        private Document FindDocument(string filePath) => Workspace.GetDocument(filePath);

        private static bool SamePath(string left, string right)
        {
            return left != null && right != null && string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
        }
    }
}

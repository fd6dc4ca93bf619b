using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn
{
    /// <summary>
    /// The code that runs around a position: its executable context (a method, accessor, local function or lambda), the
    /// parameters it declares and the local variables declared in it so far.
    /// </summary>
    public static class ExecutableContextExtensions
    {
        public static SyntaxNode GetMostNestedExecutableContext(this SyntaxNode root, int position)
        {
            return root.FindToken(position).Parent?.AncestorsAndSelf().FirstOrDefault(IsExecutableContext);
        }

        /// <summary>The innermost context that is not a lambda or anonymous method: the member (or local function) that has a symbol.</summary>
        public static SyntaxNode GetMostNestedNonAnonymousExecutableContext(this SyntaxNode root, int position)
        {
            var context = root.FindToken(position).Parent?.AncestorsAndSelf().FirstOrDefault(n => IsExecutableContext(n) && !n.IsAnonymousMethod());
            return context is ArrowExpressionClauseSyntax ? context.Parent : context;
        }

        public static bool IsAnonymousMethod(this SyntaxNode node)
        {
            return node is AnonymousFunctionExpressionSyntax;
        }

        public static IEnumerable<SyntaxNode> GetExecutableContextParameters(this SyntaxNode context)
        {
            switch (context)
            {
                case BaseMethodDeclarationSyntax method:
                    return method.ParameterList.Parameters;
                case LocalFunctionStatementSyntax localFunction:
                    return localFunction.ParameterList.Parameters;
                case ParenthesizedLambdaExpressionSyntax lambda:
                    return lambda.ParameterList.Parameters;
                case SimpleLambdaExpressionSyntax lambda:
                    return new[] { lambda.Parameter };
                case AnonymousMethodExpressionSyntax anonymousMethod:
                    return anonymousMethod.ParameterList?.Parameters ?? Enumerable.Empty<ParameterSyntax>();
                case AccessorDeclarationSyntax accessor when accessor.Parent?.Parent is IndexerDeclarationSyntax indexer:
                    return indexer.ParameterList.Parameters;
                case ArrowExpressionClauseSyntax arrow when arrow.Parent is IndexerDeclarationSyntax indexer:
                    return indexer.ParameterList.Parameters;
                default:
                    return Enumerable.Empty<ParameterSyntax>();
            }
        }

        /// <summary>The local variables in scope at the position that are declared before it.</summary>
        public static IEnumerable<ILocalSymbol> GetLocalVariablesInContext(this SemanticModel semanticModel, int position, ImmutableArray<ISymbol> availableSymbols)
        {
            var symbols = availableSymbols.IsDefaultOrEmpty ? semanticModel.LookupSymbols(position) : availableSymbols;
            return symbols.OfType<ILocalSymbol>()
                .Where(local => local.DeclaringSyntaxReferences.All(reference => reference.Span.Start < position));
        }

        /// <summary>The method, accessor, local function or property body that holds the node (anonymous functions are looked
        /// through), or null.</summary>
        public static SyntaxNode GetParentCodeContext(this SyntaxNode node)
        {
            return node.AncestorsAndSelf().FirstOrDefault(n => n.IsExecutableContext() && !n.IsAnonymousMethod());
        }

        public static bool IsExecutableContext(this SyntaxNode node)
        {
            return node is BaseMethodDeclarationSyntax || node is AccessorDeclarationSyntax ||
                   node is LocalFunctionStatementSyntax || node is AnonymousFunctionExpressionSyntax ||
                   node is ArrowExpressionClauseSyntax && (node.Parent is PropertyDeclarationSyntax || node.Parent is IndexerDeclarationSyntax);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Roslyn.SymbolHelpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp;

namespace SolvaVex.DebuggerSharedPro.Services.Share.SignatureHelp
{
    /// <summary>
    /// The parameter hints of the call being written at a position (for the cloud debugger's web editor): the overloads of
    /// the method or constructor whose argument list holds the position, the one the arguments bind to, and the argument
    /// the position is in.
    /// </summary>
    public static class SignatureHelpService
    {
        public static SignatureHelpResponse GetParameterHints(SemanticModel semanticModel, int position)
        {
            SyntaxToken token = semanticModel.SyntaxTree.GetRoot().FindToken(position);
            ArgumentListSyntax argumentList = token.Parent?.AncestorsAndSelf().OfType<ArgumentListSyntax>()
                .FirstOrDefault(list => list.OpenParenToken.Span.End <= position && (list.CloseParenToken.IsMissing || position <= list.CloseParenToken.SpanStart));
            if (argumentList == null)
            {
                return null;
            }

            List<IMethodSymbol> overloads = GetOverloads(semanticModel, argumentList.Parent);
            if (overloads.Count == 0)
            {
                return null;
            }

            var bound = semanticModel.GetSymbolInfo(argumentList.Parent).Symbol as IMethodSymbol;
            int activeParameter = argumentList.Arguments.GetSeparators().Count(comma => comma.SpanStart < position);
            int activeSignature = bound != null ? overloads.IndexOf(bound) : -1;
            if (activeSignature < 0)
            {
                activeSignature = System.Math.Max(0, overloads.FindIndex(m => m.Parameters.Length > activeParameter));
            }

            return new SignatureHelpResponse
            {
                Signatures = overloads.Select(ToItem).ToList(),
                ActiveSignature = activeSignature,
                ActiveParameter = activeParameter
            };
        }

        private static List<IMethodSymbol> GetOverloads(SemanticModel semanticModel, SyntaxNode call)
        {
            switch (call)
            {
                case InvocationExpressionSyntax invocation:
                    return semanticModel.GetMemberGroup(invocation.Expression).OfType<IMethodSymbol>().ToList();
                case ObjectCreationExpressionSyntax creation:
                    var type = semanticModel.GetTypeInfo(creation).Type as INamedTypeSymbol;
                    return type == null
                        ? new List<IMethodSymbol>()
                        : type.InstanceConstructors.Where(c => semanticModel.IsAccessible(creation.SpanStart, c)).ToList();
                default:
                    return new List<IMethodSymbol>();
            }
        }

        private static SignatureHelpItem ToItem(IMethodSymbol method)
        {
            DocumentationComment documentation = DocumentationConverter.GetStructuredDocumentation(method, "\n");
            return new SignatureHelpItem
            {
                Name = method.MethodKind == MethodKind.Constructor ? method.ContainingType.Name : method.Name,
                Label = method.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                Documentation = documentation.SummaryText,
                Parameters = method.Parameters.Select(parameter => new SignatureHelpParameter
                {
                    Name = parameter.Name,
                    Label = parameter.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat),
                    Documentation = string.Empty
                }).ToList(),
                StructuredDocumentation = documentation
            };
        }
    }
}

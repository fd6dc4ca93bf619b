using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>Finds where the debugger stops in a method or a property setter declared in a source file.</summary>
    public static class FileLocationFinder
    {
        private const string SetterPrefix = "set_";

        /// <param name="memberName">A method name, or <c>set_Name</c> for the setter of the property Name.</param>
        /// <param name="type">The type whose own members are searched (null: the whole file).</param>
        /// <param name="parameters">The method's parameter types, <c>(decimal,int)</c> (null: any overload).</param>
        /// <returns>The start of the member's body (the setter's <c>set</c> of an auto-property), or null when the file has no such member.</returns>
        public static FileLocation GetMethodOrSetterLocation(SyntaxTree syntaxTree, string memberName, TypeDeclarationSyntax type = null, string parameters = null)
        {
            if (syntaxTree == null || string.IsNullOrEmpty(memberName))
            {
                return null;
            }

            IEnumerable<SyntaxNode> members = type?.Members.AsEnumerable() ?? syntaxTree.GetRoot().DescendantNodes();
            SyntaxNodeOrToken? start = null;
            if (memberName.StartsWith(SetterPrefix))
            {
                string propertyName = memberName.Substring(SetterPrefix.Length);
                AccessorDeclarationSyntax setter = members.OfType<PropertyDeclarationSyntax>()
                    .Where(property => property.Identifier.ValueText == propertyName && property.AccessorList != null)
                    .SelectMany(property => property.AccessorList.Accessors)
                    .FirstOrDefault(accessor => accessor.IsKind(SyntaxKind.SetAccessorDeclaration));
                if (setter != null)
                {
                    start = BodyStart(setter.Body, setter.ExpressionBody) ?? setter.Keyword;
                }
            }
            else
            {
                MethodDeclarationSyntax method = members.OfType<MethodDeclarationSyntax>()
                    .FirstOrDefault(m => m.Identifier.ValueText == memberName && (m.Body != null || m.ExpressionBody != null) && (parameters == null
                        || parameters == "(" + string.Join(",", m.ParameterList.Parameters.Select(p => p.Type.ToString().Replace(" ", string.Empty))) + ")"));
                if (method != null)
                {
                    start = BodyStart(method.Body, method.ExpressionBody);
                }
            }

            if (start == null)
            {
                return null;
            }

            var position = syntaxTree.GetLineSpan(start.Value.Span).StartLinePosition;
            return new FileLocation(syntaxTree.FilePath, new DebuggerPosition(position.Line + 1, position.Character + 1));
        }

        private static SyntaxNodeOrToken? BodyStart(BlockSyntax body, ArrowExpressionClauseSyntax expressionBody)
        {
            if (body != null)
            {
                return body.OpenBraceToken;
            }
            if (expressionBody != null)
            {
                return expressionBody.Expression;
            }
            return null;
        }
    }
}

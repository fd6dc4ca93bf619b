using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Roslyn.SyntaxRewriters
{
    /// <summary>
    /// Puts <c>typeof(TheEnclosingType).Assembly</c> in place of <c>Assembly.GetExecutingAssembly()</c>: code taken out of
    /// its method and run from another assembly (the woven query) must still mean the assembly it was written in.
    /// </summary>
    public class GetExecutingAssemblyRewriter : CSharpSyntaxRewriter
    {
        public override SyntaxNode VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            TypeDeclarationSyntax[] enclosingTypes = node.Ancestors().OfType<TypeDeclarationSyntax>().Reverse().ToArray();
            if (node.ArgumentList.Arguments.Count == 0 && enclosingTypes.Length > 0 &&
                node.Expression is MemberAccessExpressionSyntax memberAccess &&
                memberAccess.Name.Identifier.ValueText == nameof(System.Reflection.Assembly.GetExecutingAssembly) &&
                memberAccess.Expression.ToString().EndsWith(nameof(System.Reflection.Assembly)))
            {
                string typeName = string.Join(".", enclosingTypes.Select(t => t.Identifier.ValueText + t.TypeParameterList));
                return SyntaxFactory.ParseExpression($"typeof({typeName}).Assembly").WithTriviaFrom(node);
            }
            return base.VisitInvocationExpression(node);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>Finds where in the solution's source a breakpoint actually stands: the code on a file breakpoint's line,
    /// or the body of a function breakpoint's method or property setter.</summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakpointLocator
    {
        private readonly IWorkspaceProviderSpecific _workspaceProvider;

        [ImportingConstructor]
        public BreakpointLocator(IWorkspaceProviderSpecific workspaceProvider)
        {
            _workspaceProvider = workspaceProvider;
        }

        /// <returns>The location of the code the breakpoint stops at, or null when there is none
        /// (no code on the line, or no source for the function).</returns>
        public FileLocation LocateBreakpoint(BreakpointLocation location)
        {
            switch (location)
            {
                case FileBreakpointLocation fileLocation:
                    return LocateInFile(fileLocation);
                case FunctionBreakpointLocation functionLocation:
                    return LocateFunction(functionLocation);
                default:
                    return null;
            }
        }

        /// <summary>Splits a debugger function name (<c>Ns.Type.set_Name</c>, <c>Ns.Type.Method(int)</c>) into its type and member.</summary>
        /// <returns>The type's name (empty when the function name holds no type).</returns>
        public static string ParseMemberName(string functionName, out string memberName)
        {
            string name = functionName ?? string.Empty;
            int parameters = name.IndexOf('(');
            if (parameters >= 0)
            {
                name = name.Substring(0, parameters);
            }
            name = name.Trim();

            int lastDot = name.LastIndexOf('.');
            memberName = name.Substring(lastDot + 1);
            return lastDot < 0 ? string.Empty : name.Substring(0, lastDot);
        }

        private static FileLocation LocateInFile(FileBreakpointLocation location)
        {
            if (!File.Exists(location.File))
            {
                return null;
            }

            SyntaxTree tree = CSharpSyntaxTree.ParseText(File.ReadAllText(location.File), path: location.File);
            var lines = tree.GetText().Lines;
            if (location.FileLine < 1 || location.FileLine > lines.Count)
            {
                return null;
            }

            var line = lines[location.FileLine - 1];
            int from = line.Start + Math.Max(0, Math.Min(location.FileColumn - 1, line.End - line.Start));
            SyntaxToken token = tree.GetRoot().DescendantTokens(line.Span)
                .FirstOrDefault(t => t.SpanStart >= from && line.Span.Contains(t.SpanStart) && IsExecutable(t));
            if (token.RawKind == 0)
            {
                return null;
            }

            // The debugger stops at the start of the statement the line's code belongs to.
            StatementSyntax statement = token.Parent.AncestorsAndSelf().OfType<StatementSyntax>().FirstOrDefault(s => !(s is BlockSyntax));
            int start = statement != null && !IsBrace(token) ? statement.SpanStart : token.SpanStart;
            var position = tree.GetLineSpan(new Microsoft.CodeAnalysis.Text.TextSpan(start, 0)).StartLinePosition;
            return new FileLocation(location.File, new DebuggerPosition(position.Line + 1, position.Character + 1));
        }

        private static bool IsBrace(SyntaxToken token) =>
            token.IsKind(SyntaxKind.OpenBraceToken) || token.IsKind(SyntaxKind.CloseBraceToken);

        // Code runs inside method, accessor and lambda bodies; declarations around them hold none.
        private static bool IsExecutable(SyntaxToken token)
        {
            foreach (SyntaxNode node in token.Parent.AncestorsAndSelf())
            {
                if (node is BlockSyntax || node is ArrowExpressionClauseSyntax)
                {
                    return true;
                }
                if (node is AccessorDeclarationSyntax accessor)
                {
                    return accessor.Body == null && accessor.ExpressionBody == null;
                }
                if (node is MemberDeclarationSyntax)
                {
                    return false;
                }
            }
            return false;
        }

        private FileLocation LocateFunction(FunctionBreakpointLocation location)
        {
            string typeName = StripTypeArguments(ParseMemberName(location.FunctionName, out string memberName));
            int open = (location.FunctionName ?? string.Empty).IndexOf('(');
            string parameters = open < 0 ? null : location.FunctionName.Substring(open).Replace(" ", string.Empty);
            foreach (SyntaxTree tree in SourceTrees())
            {
                foreach (TypeDeclarationSyntax type in tree.GetRoot().DescendantNodes().OfType<TypeDeclarationSyntax>()
                    .Where(type => typeName.Length == 0 || QualifiedName(type) == typeName))
                {
                    FileLocation found = FileLocationFinder.GetMethodOrSetterLocation(tree, memberName, type, parameters);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private IEnumerable<SyntaxTree> SourceTrees()
        {
            Solution solution = _workspaceProvider?.GetWorkspace()?.CurrentSolution;
            if (solution == null)
            {
                yield break;
            }

            foreach (Document document in solution.Projects.Where(p => p.Language == LanguageNames.CSharp).SelectMany(p => p.Documents))
            {
                if (document.TryGetSyntaxTree(out SyntaxTree tree))
                {
                    yield return tree;
                }
                else if (File.Exists(document.FilePath))
                {
                    yield return CSharpSyntaxTree.ParseText(File.ReadAllText(document.FilePath), path: document.FilePath);
                }
            }
        }

        private static string QualifiedName(BaseTypeDeclarationSyntax type)
        {
            var parts = new List<string>();
            for (SyntaxNode node = type; node != null; node = node.Parent)
            {
                switch (node)
                {
                    case BaseTypeDeclarationSyntax declaration:
                        parts.Insert(0, declaration.Identifier.ValueText);
                        break;
                    case NamespaceDeclarationSyntax ns:
                        parts.Insert(0, ns.Name.ToString());
                        break;
                }
            }
            return string.Join(".", parts);
        }

        private static string StripTypeArguments(string typeName)
        {
            var result = new System.Text.StringBuilder();
            int depth = 0;
            foreach (char c in typeName)
            {
                if (c == '<') depth++;
                else if (c == '>') depth--;
                else if (depth == 0) result.Append(c);
            }
            return result.ToString();
        }
    }
}

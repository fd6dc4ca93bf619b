using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Services;

namespace DebuggerShared.Hud
{
    /// <summary>What the exception annotations offer on the code that is about to throw.</summary>
    public static class ExceptionHudUtils
    {
        /// <summary>
        /// Skips the statement that holds <paramref name="node"/>: the debugger's next statement becomes the one after it
        /// in its block (or the block's end), as "Set Next Statement" at that place does.
        /// </summary>
        public static void SkipLine(SyntaxNode node)
        {
            var statement = node.FirstAncestorOrSelf<StatementSyntax>();
            var block = (BlockSyntax)statement.Parent;
            int index = block.Statements.IndexOf(statement);
            SyntaxNodeOrToken next = index + 1 < block.Statements.Count ? (SyntaxNodeOrToken)block.Statements[index + 1] : block.CloseBraceToken;
            LinePosition position = next.GetLocation().GetLineSpan().StartLinePosition;

            Window window = VisualStudioServices.Dte.ItemOperations.OpenFile(node.SyntaxTree.FilePath);
            var selection = (TextSelection)window.Document.Selection;
            selection.MoveToLineAndOffset(position.Line + 1, position.Character + 1);
            VisualStudioServices.Dte.ExecuteCommand("Debug.SetNextStatement");
        }
    }
}

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    internal partial class FluentExceptionViewModel
    {
        /// <summary>Whether the query's statement stands in a block, so that the debugger can go on past it (see ExceptionHudUtils.SkipLine).</summary>
        private static bool IsInsideBlock(SyntaxNode query)
        {
            return query?.FirstAncestorOrSelf<StatementSyntax>()?.Parent is BlockSyntax;
        }
    }
}

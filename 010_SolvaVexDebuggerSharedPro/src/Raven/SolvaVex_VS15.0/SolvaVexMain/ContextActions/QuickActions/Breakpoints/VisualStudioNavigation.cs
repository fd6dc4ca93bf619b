/*
 * Moves the editor to a file position through the automation model. Each method returns false when
 * the target cannot be reached and true once the selection has moved.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Services;
// using SolvaVex.Infrastructure.Extensions; (no source holds this namespace, and the file uses nothing of it)
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints
{
    public static class VisualStudioNavigation
    {
        public static bool GoToFileLineColumn(string file, int line, int column)
        {
            VisualStudioServices.Dte.ItemOperations.OpenFile(file, "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}");
            // If there is no active document after opening, there is no selection to move, so
            // false is returned.
            if (VisualStudioServices.Dte.ActiveDocument == null) return false;
            ((EnvDTE.TextSelection)VisualStudioServices.Dte.ActiveDocument.Selection).MoveToLineAndOffset(line, column, false);
            return true;
        }

        public static bool GoToFileLocation(string file, DebuggerPosition position)
        {
            return GoToFileLineColumn(file, position.Line, position.Column);
        }

        public static bool GoToSymbolLocation(ISymbol symbol)
        {
            // Only the first declared location is used. A symbol with no locations makes First
            // throw, and one defined in metadata has no file to open.
            var loc = symbol.Locations.First();
            if (loc.IsInMetadata)
                return false;
            var position = new DebuggerPosition(loc.GetLineSpan().StartLinePosition);
            return GoToFileLocation(loc.SourceTree.FilePath, position);
        }
    }
}

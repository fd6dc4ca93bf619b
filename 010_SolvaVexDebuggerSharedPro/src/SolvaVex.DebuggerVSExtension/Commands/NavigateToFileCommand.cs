/*
 * Opens a source file in the Visual Studio editor and moves the caret to a given line. It throws
 * FileNotFoundException before touching the IDE when the path is not on disk.
 */
using System.IO;
using DebuggerShared.Services;
using EnvDTE80;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    public class NavigateToFileCommand
    {
        public string FileName { get; set; }
        public int LineNumber { get; set; }
    }

    public class NavigateToFileCommandHandler : ICommandHandler<NavigateToFileCommand>
    {
        public void Handle(NavigateToFileCommand command)
        {
            if (!File.Exists(command.FileName))
            {
                throw new FileNotFoundException("The specified file was not found", command.FileName);
            }

            DTE2 dte = VisualStudioServices.Dte;

            dte.ItemOperations.OpenFile(command.FileName, "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}");

            // The line jump happens only when opening the file left an active document.
            if (dte.ActiveDocument != null)
            {
                var selection = (EnvDTE.TextSelection)dte.ActiveDocument.Selection;
                selection.GotoLine(command.LineNumber);
            }
        }
    }
}

// Stands in for Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace, the Roslyn workspace of the solution
// open in Visual Studio, which Visual Studio exports to MEF. Visual Studio is the host: it creates the workspace.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Host;

namespace Microsoft.VisualStudio.LanguageServices
{
    public abstract class VisualStudioWorkspace : Workspace
    {
        protected VisualStudioWorkspace(HostServices hostServices)
            : base(hostServices, WorkspaceKind.Host)
        {
        }
    }
}

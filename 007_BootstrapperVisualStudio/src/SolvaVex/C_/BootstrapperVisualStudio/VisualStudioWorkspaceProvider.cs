/*
 * Supplies the Roslyn workspace of the running Visual Studio instance, which MEF injects into
 * VisualStudioWorkspace through the Import attribute, and marks itself as serving the Visual
 * Studio debugger mode.
 */
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace SolvaVex.BootstrapperVisualStudio
{
    [Export(typeof(IWorkspaceProviderSpecific))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualStudioWorkspaceProvider : IWorkspaceProviderSpecific
    {
        [Import]
        public VisualStudioWorkspace VisualStudioWorkspace { get; set; }
        public Workspace GetWorkspace()
        {
            return VisualStudioWorkspace;
        }

        public SolvaVexDebuggerMode SolvaVexDebuggerMode { get; } = SolvaVexDebuggerMode.VisualStudio;
    }
}

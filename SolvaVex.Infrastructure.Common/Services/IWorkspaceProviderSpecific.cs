using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>Gives the Roslyn workspace of the host that runs SolvaVex in the given mode.</summary>
    public interface IWorkspaceProviderSpecific
    {
        Workspace GetWorkspace();

        SolvaVexDebuggerMode SolvaVexDebuggerMode { get; }
    }
}

using System.ComponentModel.Composition;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>
    /// A service that the package starts once Visual Studio has loaded it. Implementers need not export it:
    /// the export is inherited, so every implementer is found in the component model and started.
    /// </summary>
    [InheritedExport]
    public interface IStartable
    {
        void Start();

        /// <summary>True when the service may start once Visual Studio is idle rather than at once.</summary>
        bool CanWaitForIdle { get; }
    }
}

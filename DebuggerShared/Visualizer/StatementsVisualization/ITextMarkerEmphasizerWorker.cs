using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    /// <summary>
    /// Emphasizes the code whose values are shown (the statement, or the LINQ query analysed) in place of Visual Studio's
    /// own markers there; started with the package, when it starts listening.
    /// </summary>
    public interface ITextMarkerEmphasizerWorker : IStartable
    {
        void Initialize();
    }
}

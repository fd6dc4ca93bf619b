using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;

namespace DebuggerShared.Services
{
    /// <summary>The analyses of the language service for the Visual Studio version SolvaVex runs in.</summary>
    public interface ILanguageServiceVersionSpecific
    {
        BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer();
    }
}

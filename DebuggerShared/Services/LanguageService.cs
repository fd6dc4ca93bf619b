using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Services
{
    /// <summary>The C# language service's analyses over the code the debugger stopped in; each made once.</summary>
    public class LanguageService : ILanguageServiceVersionSpecific
    {
        private readonly DebugController _debugController;
        private BranchingPrecognitionAnalyzer _branchingAnalyzer;

        public LanguageService(DebugController debugController)
        {
            _debugController = debugController;
        }

        public BranchingPrecognitionAnalyzer GetOrCreateBranchingPrecognitionAnalyzer()
        {
            return _branchingAnalyzer ?? (_branchingAnalyzer = new BranchingPrecognitionAnalyzer(_debugController));
        }
    }
}

using DebuggerShared.Visualizer;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    /// <summary>An exception precognition analysis and the break it was made at.</summary>
    public class ExceptionPrecognitionResult
    {
        public ExceptionPrecognitionResult(DebuggerBreakParseData parseData, ExceptionPrecognitionAnalysis analysis)
        {
            ParseData = parseData;
            Analysis = analysis;
        }

        public DebuggerBreakParseData ParseData { get; }

        public ExceptionPrecognitionAnalysis Analysis { get; }
    }
}

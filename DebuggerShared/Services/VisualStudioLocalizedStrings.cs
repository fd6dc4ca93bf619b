namespace DebuggerShared.Services
{
    /// <summary>Texts that Visual Studio's debugger shows, which SolvaVex recognizes in what it reads (English Visual Studio).</summary>
    public static class VisualStudioLocalizedStrings
    {
        /// <summary>The value Visual Studio 2015 and later give a property whose evaluation timed out.</summary>
        public const string EvaluationTimedOutVS2015AndUp = "Evaluation timed out";
    }
}

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>The probe that the rewritten LINQ queries call inside the debugged program (SolvaVex.Debugger.Probe).</summary>
    public class ProbeInjector
    {
        /// <summary>The probe's file, beside the extension's assembly.</summary>
        public const string DebuggerProbeDllName = "SolvaVex.Debugger.Probe.dll";
    }
}

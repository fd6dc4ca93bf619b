/*
 * Outcome of a Foresee analysis: success, or one of three reasons the analysis is unsupported.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Identifier.Foresee
{
    public enum ForeseeAnalisysResult
    {
        Success,
        EnumerableTypeNotSupported,
        Procces64BitNotSupported,
        VisualStudio2010And2012And2015NotSupported
    }
}

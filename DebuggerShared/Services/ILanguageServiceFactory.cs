namespace DebuggerShared.Services
{
    /// <summary>Hands out the language service for the Visual Studio version SolvaVex runs in (made on first use).</summary>
    public interface ILanguageServiceFactory
    {
        ILanguageServiceVersionSpecific GetOrCreate();
    }
}

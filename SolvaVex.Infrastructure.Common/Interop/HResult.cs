namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>Reads the HRESULTs that COM methods return.</summary>
    public static class HResult
    {
        /// <summary>Success codes are not negative (S_OK, S_FALSE …).</summary>
        public static bool Succeeded(this int hr) => hr >= 0;
    }
}

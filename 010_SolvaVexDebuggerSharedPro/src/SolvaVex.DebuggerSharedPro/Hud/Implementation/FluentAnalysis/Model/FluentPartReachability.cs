namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    /// <summary>
    /// In almost all cases, the part will be reachable, but when using ToListAsync in the declaration
    /// statement based flow, the part can no longer be part of the analysed statement and therefore we can
    /// not calculate it at all.
    /// We can simply point our flow window to the adjecent node that will produce the same elemets, so we need
    /// to qaulify for this at this point.
    /// </summary>
    public enum FluentPartReachability
    {
        /// <summary>
        /// Unknown is not member zero, so the default value is Reachable. Set Unknown explicitly
        /// when initialising.
        /// </summary>
        Reachable,
        NotReachable,
        /// <summary>
        /// Initial value, should not appear when calculated
        /// </summary>
        Unknown
    }
}
